/*
 * Runs two teaching stages of a chemistry lab. In the change stage, temperature drives water
 * molecules between ice, liquid and gas motion, burning methane shows new substances forming, and
 * a quiz asks whether listed changes are physical or chemical. In the direction-and-heat stage, a
 * closed box of moving molecules is sampled and graphed over time, and a reactor drives a
 * thermometer and an energy diagram for heat given off or absorbed. Build methods create panels
 * and 3D objects and keep them in fields that the update, load and UI methods read later, so the
 * build methods must run first. Scenario switches go through SetDrMode, DrLoad and HeatLoad, which
 * end by redrawing the question card and the guidance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    public partial class ReactionLab : MonoBehaviour
    {
        // ==== খেলা ৩: রাসায়নিক পরিবর্তন — দহন ====
        void ChangeDone()
        {
            // Finishes the burning reaction. The flag makes ChangeUI move its guidance to the
            // final step and relabel the fire button, and a flame target of 0 lets StepFlame fade
            // the flame out.
            _chFired = true;
            _chFlame.target = 0f;
            SetTitle("CH<sub>4</sub> + 2O<sub>2</sub> → CO<sub>2</sub> + 2H<sub>2</sub>O + তাপ", Hex("8ce99a"));
            ShowTip("নতুন পদার্থ তৈরি! CO<sub>2</sub> আর H<sub>2</sub>O");
            // Fills the "after" column of the atom table, which shows the same atom counts as the
            // "before" column.
            ChangeCount(true);
            Note(_chMsg, "<b>নতুন পদার্থ তৈরি হলো!</b> পরমাণু গুনে দেখুন: আগে C ১, H ৪, O ৪। পরেও C ১, H ৪, O ৪। কোনো পরমাণু হারায়নি, কিন্তু বন্ধন ভেঙে নতুন অণু তৈরি হয়েছে। এটাই রাসায়নিক পরিবর্তন।", 1);
            Celebrate(Vector3.zero);
            ChangeUI();
        }

        /// <summary>
        /// Writes column 2, the "after" cell of each row that BuildChangeInfo created, for C, H and
        /// O in that order. When show is false each cell gets a placeholder again. The loop runs
        /// over _chCount but indexes the three-entry array, so it relies on exactly three rows
        /// having been built.
        /// </summary>
        void ChangeCount(bool show)
        {
            string[] after = { "১", "৪", "৪" };
            for (int i = 0; i < _chCount.Count; i++) SetText(_chCount[i][2], show ? after[i] : Q("?"));
        }

        // খেলা: এটা কি রাসায়নিক পরিবর্তন?
        void SortDraw()
        {
            // Sort is a table with one row per item: column 0 is the prompt, column 1 the answer
            // key "p" or "c", and column 2 the explanation.
            int n = ReactionContent.Sort.GetLength(0);
            // Past the last row, the prompt becomes the final tally and both answer pills are
            // disabled so no more answers can be counted.
            if (_sgI >= n)
            {
                SetText(_sgQ, $"<b>শেষ! {ReactionContent.Bn(_sgS)}/{ReactionContent.Bn(n)} ঠিক।</b>");
                SetPillDisabled(_sgP, true); SetPillDisabled(_sgC, true);
            }
            else
            {
                SetText(_sgQ, $"{ReactionContent.Bn(_sgI + 1)}. <b>{ReactionContent.Sort[_sgI, 0]}</b>");
                SetPillDisabled(_sgP, false); SetPillDisabled(_sgC, false);
            }
            // The score line uses answers given (_sgN) as its denominator, while the final tally
            // above uses the table length.
            SetText(_sgScore, $"স্কোর {ReactionContent.Bn(_sgS)}/{ReactionContent.Bn(_sgN)}");
        }
        void SortAnswer(string v)
        {
            // Returns early once every item is answered, so stray clicks after the end never
            // change the score.
            int n = ReactionContent.Sort.GetLength(0);
            if (_sgI >= n) return;
            bool ok = v == ReactionContent.Sort[_sgI, 1];
            _sgN++; if (ok) _sgS++;
            // A wrong answer first names the correct category from column 1, then the explanation
            // from column 2 follows in both cases.
            string res = (ok ? "<b>ঠিক!</b> " : $"<b>হয়নি, এটা {(ReactionContent.Sort[_sgI, 1] == "p" ? "ভৌত" : "রাসায়নিক")}।</b> ") + ReactionContent.Sort[_sgI, 2];
            SetText(_sgMsg, res); ShowResult(res, ok ? 1 : 2);
            // The index is advanced before redrawing, so SortDraw shows either the next prompt or
            // the final tally.
            _sgI++; SortDraw();
            // Celebrates at the end with at most one mistake. For example, with 8 items a score of
            // 7 or 8 qualifies and 6 does not.
            if (_sgI >= n && _sgS >= n - 1) Celebrate(Vector3.zero);
        }

        void ChangeUI()
        {
            // Mode 0 is the physical-change view (heat and cool water) and mode 1 is the chemical
            // view (fire). Each has its own list of guide steps, and the current step is chosen
            // from progress.
            if (_chMode == 0)
            {
                ShowActions(_chCold, _chHot);
                string[] p = { "ওপরের প্রশ্নের উত্তর দিন", "\"গরম করুন\" চেপে তাপ বাড়ান", "১০০°C পার করে বাষ্প হতে দেখুন", "\"রাসায়নিক পরিবর্তন\" কার্ড চাপুন" };
                // No guess yet (_chPick[0] < 0) means the first step: point at all three answer
                // buttons. After that, below 0°C is the heating step and from 0 to 99°C is the
                // watch-for-steam step.
                if (_chPick[0] < 0) { Guide(p, 0); PointPanel(_chAsk.opts[0].button ? (RectTransform)_chAsk.opts[0].button.transform : null, (RectTransform)_chAsk.opts[1].button.transform, (RectTransform)_chAsk.opts[2].button.transform); }
                else if (_chT < 100) { Guide(p, _chT < 0 ? 1 : 2); Point(_chHot); }
                else { Guide(p, 3); PointPanel(_chModes != null && _chModes.Count > 1 ? (RectTransform)_chModes[1].button.transform : null); }
            }
            else
            {
                // In the chemical view the cool/heat buttons are replaced by fire and reset.
                ShowActions(_chFire, _chReset);
                SetPillText(_chFire, _chFired ? "আবার আগুন দিন" : "আগুন দিন");
                string[] p = { "ওপরের প্রশ্নের উত্তর দিন", "\"আগুন দিন\" চাপুন", "পরমাণু গুনে দেখুন, তারপর খেলাটি খেলুন" };
                if (_chPick[1] < 0) { Guide(p, 0); PointPanel((RectTransform)_chAsk.opts[0].button.transform, (RectTransform)_chAsk.opts[1].button.transform, (RectTransform)_chAsk.opts[2].button.transform); }
                else if (!_chFired) { Guide(p, 1); if (_chR != null && _chR.Running) PointAll(null, null); else Point(_chFire); }
                else { Guide(p, 2); PointPanel(_sgP != null && _sgP.button ? (RectTransform)_sgP.button.transform.parent : null); }
            }
            // Refreshes the badge, which uses ChangeBadge text for this stage.
            UpdateBadge();
        }

        /// <summary>
        /// Per-frame animation. Mode 1 only advances the reactor and flame. Mode 0 tints the hot
        /// plate and moves each water molecule according to the current temperature's state.
        /// </summary>
        void UpdateChange(float dt)
        {
            float t = _clock;
            if (_chMode == 1)
            {
                ReactorUpdate(_chR, dt);
                StepFlame(_chFlame, dt, t);
                return;
            }
            // Maps the slider range -20..120°C to 0..1. For example, -20 gives 0, 50 gives 0.5 and
            // 120 gives 1.
            float heat = Mathf.Clamp01((_chT + 20f) / 140f);
            Tint(_chPlate, Hex("495057"), Hex("ff3b0a") * (heat * 1.4f));
            TintColor(_chHeatR, new Color(1f, 0.42f, 0.17f, heat * 0.45f * glowStrength));
            // A smoothing factor that scales with frame time, so easing speed does not depend on
            // frame rate. At dt = 1/60 it is about 0.033.
            float k = 1f - Mathf.Exp(-dt * 2f);
            for (int i = 0; i < _chW.Count; i++)
            {
                WaterMol w = _chW[i];
                Transform tr = w.m.g;
                if (_chT < 0)
                {
                    // Ice: jitter amplitude grows from 0.02 at -20°C toward 0.08 near 0°C, and
                    // each molecule is pulled halfway toward its lattice home plus a sine wobble
                    // offset by its index.
                    float j = 0.02f + 0.06f * (_chT + 20f) / 20f;   // গরম হলে কাঁপুনি বাড়ে
                    var wobble = new Vector3(Mathf.Sin(t * 20f + i), Mathf.Sin(t * 17f + i * 2f), Mathf.Sin(t * 23f + i * 3f)) * j;
                    tr.localPosition = Vector3.Lerp(tr.localPosition, w.home + wobble, 0.5f);
                    tr.localRotation = Quaternion.Slerp(tr.localRotation, Quaternion.identity, k);
                }
                else if (_chT < 100)
                {
                    // Liquid: a random walk in the horizontal plane, clamped to ±1.9 in x and ±1.2
                    // in z, then eased toward, so molecules slide around but stay in the pool.
                    w.liq += new Vector3(Rnd(-1f, 1f), 0f, Rnd(-1f, 1f)) * (dt * 0.8f);
                    w.liq.x = Mathf.Clamp(w.liq.x, -1.9f, 1.9f); w.liq.z = Mathf.Clamp(w.liq.z, -1.2f, 1.2f);
                    tr.localPosition = Vector3.Lerp(tr.localPosition, w.liq, k * 0.8f);
                    tr.Rotate(dt * 34f, dt * 46f, 0f, Space.Self);
                }
                else
                {
                    // Gas: straight-line motion, faster when hotter. The speed factor is 0.6 +
                    // T/200, which is 1.1 at 100°C and 1.2 at 120°C.
                    Vector3 pos = tr.localPosition + w.v * (dt * (0.6f + _chT / 200f));
                    var lim = new Vector3(3.2f, 3f, 1.8f);
                    for (int a = 0; a < 3; a++)
                    {
                        // The floor sits at y = -1.3, not -3. On whichever side a molecule
                        // crosses, it is clamped back and that velocity component is flipped, so
                        // it bounces off the walls.
                        float lo = a == 1 ? -1.3f : -lim[a];
                        if (pos[a] > lim[a]) { pos[a] = lim[a]; Vector3 vv = w.v; vv[a] *= -1; w.v = vv; }
                        if (pos[a] < lo) { pos[a] = lo; Vector3 vv = w.v; vv[a] *= -1; w.v = vv; }
                    }
                    tr.localPosition = pos;
                    tr.Rotate(dt * 115f, dt * 143f, 0f, Space.Self);
                }
            }
        }
        /// <summary>
        /// The physical-view badge shows the current temperature in Bengali digits, and the
        /// chemical view shows a fixed label.
        /// </summary>
        string ChangeBadge() => _chMode == 0 ? $"ভৌত পরিবর্তন · {ReactionContent.Bn(_chT)}°C" : "রাসায়নিক পরিবর্তন · মিথেন পোড়ানো";

        void BuildChangeControls(Transform content)
        {
            var card = VBox(content, 10f, "Change Panel");
            _chModes = Modes(card, ChModeNames, SetChMode);
            _chSliderBox = VBox(card, 6f, "Temperature");
            // The slider covers -20..120°C, and values are rounded to whole degrees before
            // ChangeTemp.
            _chTempVal = SliderRow(_chSliderBox, "তাপমাত্রা", out _chSlider, -20f, 120f, Hex("a78bfa"), v => ChangeTemp(Mathf.RoundToInt(v), true));
            // The guess card has three options, and a choice is reported to ChangePick.
            _chAsk = MakeAsk(card, "Ask Card", 3, ChangePick);
            NoteCard(card, out _chMsg);
            var sort = Card(card, "Sort Game", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 8f);
            Section(sort, "খেলা: ভৌত না রাসায়নিক?");
            _sgQ = InfoText(sort, "", 18f, CInk, "Question");
            var srow = HBox(sort, 8f, TextAnchor.MiddleLeft, "Answer Row");
            // The pills pass the same "p"/"c" keys that column 1 of the Sort table uses.
            _sgP = MakePill(srow, "ভৌত", 1, () => SortAnswer("p")); _sgC = MakePill(srow, "রাসায়নিক", 1, () => SortAnswer("c"));
            _sgScore = Txt(srow, "", 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.Right, "Score");
            if (_fresh) Flex(_sgScore.gameObject);
            _sgMsg = InfoText(sort, "", 16f, CMuted, "Message");
            Pause(card);
            // The cool and heat buttons step by 20 degrees from the current temperature.
            _chCold = ActionButton("ঠান্ডা করুন", () => ChangeTemp(_chT - 20, true));
            _chHot = ActionButton("গরম করুন", () => ChangeTemp(_chT + 20, true));
            _chFire = ActionButton("আগুন দিন", ChangeFire);
            _chReset = ActionButton("আবার শুরু", ChangeReset);
            // Slot 0 of the control roots and, in BuildChangeInfo, slot 0 of the panes belong to
            // this stage.
            _ctrlRoots[0] = card.gameObject;
        }

        void BuildChangeInfo(Transform content)
        {
            var card = VBox(content, 12f, "Change Info");
            InfoHeader(card, "৭.১ · পদার্থের পরিবর্তন", ReactionContent.PartTags[0], "অণু কি বদলালো?");
            var intro = InfoBlock(card, "Intro");
            _chBody = InfoText(intro, "<b>ভৌত পরিবর্তনে</b> শুধু বাহ্যিক অবস্থা বদলায়, অণু একই থাকে (বরফ, পানি, বাষ্প সবই H<sub>2</sub>O)। " +
                "<b>রাসায়নিক পরিবর্তনে</b> পুরোনো বন্ধন ভাঙে, নতুন বন্ধন গড়ে, সম্পূর্ণ নতুন পদার্থ তৈরি হয়।", 18f, CInk, "Body");
            _chCountBox = Block(card, "Atom Count", "পরমাণু গুনে দেখুন");
            GridRow(_chCountBox, new[] { "মৌল", "আগে", "পরে" }, true, out _);
            // The row list is cleared before rows are added, so a rebuild does not leave stale
            // cells that ChangeCount would write into.
            _chCount.Clear();
            string[] el = { "C", "H", "O" }; string[] a = { "১", "৪", "৪" };
            // Each row starts with "?" in the after column, and ChangeCount writes the count there
            // later.
            for (int i = 0; i < 3; i++) { GridRow(_chCountBox, new[] { el[i], a[i], "?" }, false, out var cells); _chCount.Add(cells); }
            var next = Block(card, "Next Question", "পরের প্রশ্ন");
            InfoText(next, "রাসায়নিক বিক্রিয়া কি সবসময় এক দিকেই চলে? আর তাপ নেয়, না দেয়? নিচের \"দিক ও তাপ\" অংশে দেখুন।", 17f, CMuted, "Body");
            ExampleCards(card, ReactionContent.ChExamples);
            _panes[0] = card.gameObject;
        }

        // ==== খেলা ৪: বিক্রিয়ার দিক ও তাপ ====
        void ClearDirRefs()
        {
            // Drops every reference to direction-stage objects and pooled molecules, so nothing
            // refers to objects from a previous build.
            _drP.Clear(); _drPool.Clear();
            _drR = null; _drTh = null; _drFlame = null;
            _drModes = _drScPills = _drHtPills = null; _drAsk = null;
            _drHReset = _drRestart = _drPlay = null; _drLegend.Clear();
        }

        void BuildDirStage()
        {
            // Two 3D groups sit under one root: the closed box for the direction scenarios and the
            // heat group for the reactor. SetDrMode shows only one of them at a time.
            _drRoot = Node("Direction Model", _view, true).transform;
            // ১) বদ্ধ পাত্র
            _drBox = Node("Closed Box", _drRoot, false).transform;
            BoxEdges(_drBox, new Vector3(5f, BH, BD) * 0.5f, Hex("9fe6dc", 0.55f), 0.025f);
            Solid(_drBox, "Walls", BoxMesh, Glass("box_wall", Hex("d0f4ee", 0.06f), 0.95f, Color.black), Vector3.zero, new Vector3(5f, BH, BD), Quaternion.identity);
            // The lid is kept so that DrLoad can hide it for the open-container scenario.
            _drLid = Solid(_drBox, "Lid", BoxMesh, Lit("lid_steel", Hex("868e96"), 0.75f, 0.7f, Color.black), new Vector3(0f, 1.75f, 0f), new Vector3(5.12f, 0.1f, 2.72f), Quaternion.identity).transform;
            // বার্নার
            Solid(_drBox, "Burner Base", CylMesh, Steel, new Vector3(0f, -2.75f, 0f), new Vector3(1f, 0.12f, 1f), Quaternion.identity);
            Solid(_drBox, "Burner Tube", CylMesh, Steel, new Vector3(0f, -2.45f, 0f), new Vector3(0.24f, 0.5f, 0.24f), Quaternion.identity);
            _drFlame = MakeFlame(_drBox, "Flame", new Vector3(0f, -2.12f, 0f), 2.2f);
            _drMols = Node("Molecules", _drBox, false).transform;
            // ২) তাপ বনাম ঠান্ডা
            _drHeat = Node("Heat", _drRoot, false).transform;
            _drR = MkReactor(_drHeat, 2.2f); _drR.root.localPosition = new Vector3(-0.7f, 0f, 0f);
            // The reactor reports completion to HeatDone.
            _drR.onDone = HeatDone;
            _drTh = MakeThermo(_drHeat, new Vector3(4.1f, -0.3f, 0f));
            _drAura = Glow(_drHeat, Hex("ff922b"), 8f, "Aura", false);
            _drAura.localPosition = new Vector3(-0.7f, 0f, -0.5f);
            _drAuraR = _drAura.GetComponent<MeshRenderer>();
            _result3D = ResultLabel(_drRoot, 2.8f, 8f);
        }

        /// <summary>
        /// Forgets all guesses, shown messages and visited scenarios, returns both selections to 0,
        /// and shows the first mode.
        /// </summary>
        void ResetDir() { _drPick.Clear(); _drMsgDone.Clear(); _drSeen.Clear(); _drSc = 0; _drHi = 0; SetDrMode(0); }

        void SetDrMode(int m)
        {
            _drMode = m;
            MarkModes(_drModes, m);
            // Mode 0 shows the box with its scenario pills and count graph. Mode 1 shows the
            // reactor with its reaction pills and energy diagram.
            _drBox.gameObject.SetActive(m == 0);
            _drHeat.gameObject.SetActive(m == 1);
            if (_drScBox) _drScBox.gameObject.SetActive(m == 0);
            if (_drHtBox) _drHtBox.gameObject.SetActive(m == 1);
            if (_drGraphBox) _drGraphBox.gameObject.SetActive(m == 0);
            if (_drEnergyBox) _drEnergyBox.gameObject.SetActive(m == 1);
            SetText(_drBody, m == 0
                ? "<b>একমুখী বিক্রিয়ায়</b> (→) উৎপাদ আর বিক্রিয়কে ফেরে না। <b>উভমুখী বিক্রিয়ায়</b> (<voffset=0.16em>→</voffset><space=-0.95em><voffset=-0.2em>←</voffset>) সম্মুখমুখী আর পশ্চাৎমুখী দুটোই একসাথে চলে।"
                : "বিক্রিয়ায় তাপ উৎপন্ন হলে <b>তাপোৎপাদী</b> (ΔH ঋণাত্মক), তাপ শোষিত হলে <b>তাপহারী</b> (ΔH ধনাত্মক)।");
            HideResult(); ResultTo3D("", 0);
            // Sets view extents for the active group, then reloads the current scenario or
            // reaction, so switching modes restarts that content.
            if (m == 0) { SetExtents(3f, 2.9f); DrLoad(_drSc); }
            else { SetExtents(4.8f, 2.6f); HeatLoad(_drHi); }
        }

        DMol DrAdd(string sp, Vector3 pos, bool stat)
        {
            Mol m = null;
            // Reuses a pooled molecule of the same species. Pooled entries whose object no longer
            // exists are popped and skipped, and a new molecule is made only when none is usable.
            if (_drPool.TryGetValue(sp, out var st))
                while (st.Count > 0 && (m == null || !m.g)) m = st.Pop();
            if (m == null || !m.g) m = MkMol(_drMols, sp);
            m.g.gameObject.SetActive(true);
            m.g.localScale = Vector3.one * 0.75f;
            m.g.localPosition = pos;
            m.g.localRotation = UnityEngine.Random.rotation;
            var d = new DMol { m = m, sp = sp, stat = stat,
                v = stat ? Vector3.zero : UnityEngine.Random.onUnitSphere * 1.4f,
                r = m.rad * m.g.localScale.x + 0.05f };
            m.g.localPosition = DrInside(pos, d.r);   // সব দেয়ালের ভেতরে
            _drP.Add(d);
            return d;
        }
        /// <summary>
        /// The half-size of the box that a molecule's centre may occupy, with walls at 2.5, 1.7 and
        /// 1.3, shrunk by the radius but never below 0.05. For example, r = 0.5 gives (2.0, 1.2,
        /// 0.8).
        /// </summary>
        static Vector3 DrLim(float r) { return new Vector3(Mathf.Max(0.05f, 2.5f - r), Mathf.Max(0.05f, 1.7f - r), Mathf.Max(0.05f, 1.3f - r)); }
        static Vector3 DrInside(Vector3 p, float r) { var l = DrLim(r); for (int i = 0; i < 3; i++) p[i] = Mathf.Clamp(p[i], -l[i], l[i]); return p; }
        void DrRemove(DMol o)
        {
            // Marks the record dead so that counts and sampling ignore it. The molecule is hidden
            // and pooled only if its object still exists. DrLoad removes the dead records from the
            // list.
            o.dead = true; if (!o.m.g) return; o.m.g.gameObject.SetActive(false);
            if (!_drPool.TryGetValue(o.sp, out var st)) _drPool[o.sp] = st = new Stack<Mol>();
            st.Push(o.m);
        }
        static Vector3 DrPos() { return new Vector3(Rnd(-2.1f, 2.1f), Rnd(-1.3f, 1.3f), Rnd(-0.9f, 0.9f)); }

        /// <summary>
        /// Loads a scenario. Scenario 0 has 10 H2 and 10 I2, scenario 1 has 20 HI, and scenario 2
        /// has 10 static CaCO3. Counters and history are reset first.
        /// </summary>
        void DrLoad(int k)
        {
            _drSc = k; _drSeen.Add(k);
            foreach (var o in _drP) if (!o.dead) DrRemove(o);
            _drP.Clear(); _drFwd = _drBwd = 0; _drHist.Clear(); _drRun = _drAcc = 0f;
            if (k == 0)
            {
                for (int i = 0; i < 10; i++) { DrAdd("H2", DrPos(), false); DrAdd("I2", DrPos(), false); }
            }
            else if (k == 1)
            {
                for (int i = 0; i < 20; i++) DrAdd("HI", DrPos(), false);
            }
            else
            {
                for (int i = 0; i < 10; i++)
                    DrAdd("CaCO3", new Vector3(-1.9f + (i % 5) * 0.95f, -1.35f, i < 5 ? -0.5f : 0.5f), true);
            }
            // Only scenario 2 is an open container with a burning flame underneath.
            _drLid.gameObject.SetActive(k != 2);
            _drFlame.target = k >= 2 ? 1f : 0f;
            MarkChoice(_drScPills, k);
            // Takes one sample straight away, so the graph starts with a point for the initial
            // counts.
            SetTitle(DrScen[k], Color.white); DrSample(); DrGraph();
            Note(_drMsg, k < 2 ? "অণুগুলো ছুটছে, ধাক্কা খাচ্ছে। ডান প্যানেলের লেখচিত্রে সংখ্যা দেখুন।" : "নিচে আগুন জ্বলছে। দেখুন CO<sub>2</sub>-এর কী হয়।");
            ShowTip("সম্মুখমুখী (→): <b>০</b> বার · পশ্চাৎমুখী (←): <b>০</b> বার");
            DirAsk(); DirUI();
        }

        /// <summary>
        /// Scenarios 0 and 1 share the key "hi", so a guess made in one also counts as answered in
        /// the other. Heat reactions get one key each, such as "h2".
        /// </summary>
        string DrAskKey => _drMode == 0 ? (_drSc >= 2 ? "ca" : "hi") : "h" + _drHi;
        void DirAsk()
        {
            _drPick.TryGetValue(DrAskKey, out int pk);
            // Without a stored guess, -1 is passed so the card shows the question unanswered.
            if (!_drPick.ContainsKey(DrAskKey)) pk = -1;
            if (_drMode == 0)
            {
                if (_drSc < 2)
                    ShowAsk(_drAsk, "আগে অনুমান করুন", "বন্ধ পাত্রে H<sub>2</sub> আর I<sub>2</sub> মেশালে অনেকক্ষণ পর কী থাকবে?",
                        new[] { "সব HI হয়ে যাবে", "H<sub>2</sub>, I<sub>2</sub> আর HI তিনটাই", "কিছুই বদলাবে না" }, 1, pk);
                else
                    ShowAsk(_drAsk, "আগে অনুমান করুন", "খোলা পাত্রে CaCO<sub>3</sub> গরম করলে CO<sub>2</sub>-এর কী হবে?",
                        new[] { "উড়ে চলে যাবে, আর ফিরবে না", "আবার CaCO<sub>3</sub> হয়ে যাবে", "পাত্রেই থেকে যাবে" }, 0, pk);
            }
            else ShowAsk(_drAsk, "আগে অনুমান করুন", $"<b>{HT[_drHi].n}</b>: বিক্রিয়ার সময় থার্মোমিটারের পারদ উঠবে না নামবে?",
                new[] { "উঠবে (তাপ উৎপন্ন)", "নামবে (তাপ শোষিত)" }, HT[_drHi].ex ? 0 : 1, pk);
        }
        /// <summary>
        /// The first pick per key is final, and later clicks for the same key return at once.
        /// </summary>
        void DirPick(int i)
        {
            if (_drPick.ContainsKey(DrAskKey)) return;
            _drPick[DrAskKey] = i;
            // The correct index must match the one DirAsk passes to ShowAsk for the same key.
            int ans = _drMode == 0 ? (_drSc < 2 ? 1 : 0) : (HT[_drHi].ex ? 0 : 1);
            bool ok = i == ans;
            DirAsk();
            Note(_drMsg, (ok ? "<b>ঠিক অনুমান!</b> " : "<b>দেখা যাক!</b> ") + (_drMode == 0 ? "কিছুক্ষণ দেখুন, লেখচিত্রও দেখুন।" : "\"বিক্রিয়া ঘটান\" চাপুন।"), ok ? 1 : 0);
            DirUI();
        }

        /// <summary>
        /// Counts only live records, since removed ones stay in the list until the next load.
        /// </summary>
        int DrCount(string sp) { int n = 0; foreach (var o in _drP) if (!o.dead && o.sp == sp) n++; return n; }
        void DrSample()
        {
            var h = new int[DrKeys.Length]; for (int i = 0; i < DrKeys.Length; i++) h[i] = DrCount(DrKeys[i]);
            // Keeps a rolling window of at most 60 samples, oldest dropped first.
            _drHist.Add(h); if (_drHist.Count > 60) _drHist.RemoveAt(0);
        }
        void DrGraph()
        {
            if (!_drGraph) return;
            bool fwd = _drSc < 2;
            // Columns 0–2 of the history (H2, I2, HI) are graphed for the closed box against a
            // maximum of 20. Columns 3–5 are graphed for the open container against a maximum of
            // 10. DrKeys, DrCols and names are all indexed by the same idx, so they must keep the
            // same order.
            int[] idx = fwd ? new[] { 0, 1, 2 } : new[] { 3, 4, 5 };
            float mx = fwd ? 20f : 10f;
            while (_drGraph.series.Count < 3) _drGraph.series.Add(new ReactionGraph.Series());
            string[] names = { "H<sub>2</sub>", "I<sub>2</sub>", "HI", "CaCO<sub>3</sub>", "CaO", "CO<sub>2</sub> (পাত্রে)" };
            for (int s = 0; s < 3; s++)
            {
                var sr = _drGraph.series[s]; sr.color = Hex(DrCols[idx[s]]); sr.width = 3f; sr.points.Clear();
                // x is sample index / 60, so a full window spans 0 to 59/60. For example, 15 HI
                // molecules plot at y = 0.75.
                for (int i = 0; i < _drHist.Count; i++) sr.points.Add(new Vector2(i / 60f, Mathf.Clamp01(_drHist[i][idx[s]] / mx)));
                if (s < _drLegend.Count)
                {
                    string cnt = _drHist.Count > 0 ? ReactionContent.Bn(_drHist[_drHist.Count - 1][idx[s]]) : "";
                    SetText(_drLegend[s], $"<color=#{DrCols[idx[s]]}>●</color> {names[idx[s]]} {cnt}");
                }
            }
            // Moves the marker to (-1, -1), outside the 0..1 range the points use.
            _drGraph.dot = new Vector2(-1f, -1f); _drGraph.Refresh();
        }

        void HeatLoad(int i)
        {
            _drHi = i; HeatRx h = HT[i];
            ReactorLoad(_drR, new Rx { re = h.re, pr = h.pr });
            // Each reaction starts at 25°C with the target at 25, so the thermometer stays still
            // until HeatPlay sets a new target.
            SetThermo(_drTh, 25f); _drTarget = 25f; _drHeatDone = false;
            MarkChoice(_drHtPills, i);
            SetTitle(h.n, Color.white); ShowTip(h.n + " · " + h.note);
            HeatGraph(0f);
            Note(_drMsg, "আগে অনুমান করুন, তারপর বিক্রিয়া ঘটান।");
            DirAsk(); DirUI();
        }
        float EnergyY(float x, float r, float p, float top)
        {
            // Energy profile: flat at r up to x = 0.25, a smooth rise to the peak by x = 0.5, a
            // smooth fall to p by x = 0.72, then flat at p.
            if (x <= 0.25f) return r;
            if (x <= 0.5f) return r + (top - r) * Smooth((x - 0.25f) / 0.25f);
            if (x <= 0.72f) return top + (p - top) * Smooth((x - 0.5f) / 0.22f);
            return p;
        }
        void HeatGraph(float u)
        {
            if (!_drEnergy) return;
            HeatRx h = HT[_drHi];
            // Exothermic reactions go from a high reactant level of 0.66 down to 0.18. Endothermic
            // ones go from 0.22 up to 0.62.
            float r = h.ex ? 0.66f : 0.22f, p = h.ex ? 0.18f : 0.62f;
            while (_drEnergy.series.Count < 1) _drEnergy.series.Add(new ReactionGraph.Series());
            var sr = _drEnergy.series[0]; sr.color = CAccent; sr.width = 3f; sr.points.Clear();
            for (int i = 0; i <= 60; i++) { float x = i / 60f * 0.84f; sr.points.Add(new Vector2(x, EnergyY(x, r, p, 0.94f))); }
            Color dc = h.ex ? Hex("ff6b6b") : Hex("4dabf7");
            _drEnergy.arrows.Clear();
            _drEnergy.arrows.Add(new ReactionGraph.Arrow { from = new Vector2(0.92f, r), to = new Vector2(0.92f, p), color = dc });
            // u = 0 places the marker on the reactant plateau at 0.12, and u = 1 on the product
            // plateau at 0.8. In between it follows the hump, for example u = 0.5 gives x = 0.485.
            float x0 = u <= 0f ? 0.12f : u >= 1f ? 0.8f : 0.25f + u * 0.47f;
            _drEnergy.dot = new Vector2(x0, EnergyY(x0, r, p, 0.94f)); _drEnergy.dotColor = Hex("ffe8d6");
            _drEnergy.Refresh();
            SetText(_drReText, "বিক্রিয়ক"); SetText(_drPrText, "উৎপাদ");
            // Only a positive ΔH gets "+". Any other value gets "−" with its absolute value.
            SetText(_drDhText, "ΔH = " + (h.dh > 0f ? "+" : "−") + ReactionContent.Bn(Mathf.Abs(h.dh), "0.##") + " kJ");
            _drDhText.color = dc;
            PlaceText(_drEnergy, _drReText, new Vector2(0f, r), new Vector2(0f, 14f), TextAlignmentOptions.Left);
            PlaceText(_drEnergy, _drPrText, new Vector2(0.84f, p), new Vector2(0f, 14f), TextAlignmentOptions.Right);
            PlaceText(_drEnergy, _drDhText, new Vector2(0.9f, (r + p) * 0.5f), new Vector2(-6f, 0f), TextAlignmentOptions.Right);
            SetText(_drEnergyCap, h.ex ? "শক্তি বেরিয়ে গেল → চারপাশ গরম" : "শক্তি শোষিত হলো → চারপাশ ঠান্ডা");
        }
        void HeatPlay()
        {
            if (_drR.Running) return;
            // Replaying a finished reaction first resets the reactor and thermometer.
            if (_drR.done) { ReactorReset(_drR); SetThermo(_drTh, 25f); }
            HeatRx h = HT[_drHi]; ReactorPlay(_drR);
            // Exothermic: 25 + |ΔH|/4, capped at +20, so -40 kJ gives 35°C and -92 kJ gives 45°C.
            // Endothermic: 25 − ΔH/12, capped at −15, so +60 kJ gives 20°C and +178 kJ gives 10°C.
            _drTarget = h.ex ? 25f + Mathf.Min(20f, Mathf.Abs(h.dh) / 4f) : 25f - Mathf.Min(15f, h.dh / 12f);
            ShowTip("বন্ধন ভাঙছে, নতুন বন্ধন গড়ছে... থার্মোমিটার দেখুন");
            DirUI();
        }
        /// <summary>
        /// Reset reloads the current reaction, which also clears the thermometer, the energy marker
        /// and the message.
        /// </summary>
        void HeatReset() => HeatLoad(_drHi);
    }
}
