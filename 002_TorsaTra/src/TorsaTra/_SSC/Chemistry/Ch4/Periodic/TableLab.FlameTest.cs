/*
 * Runs the flame-test part of the periodic table lab, along with shared helpers for
 * guess-then-check quizzes, a pooled puff effect, simple meshes and the formula-model atoms.
 * ResetFl clears the seen salts and the unknown sample, reselects salt 1 and restarts the main
 * quiz. UpdateFl, run with each frame's dt, moves the wire along its waypoints, raises heat while
 * a loaded wire sits in the flame, tints the flame, orbit electron and photon, and rewrites the
 * caption. The buttons built in BuildFlControls change fields such as _flCobalt or _flUnknown, and
 * the cobalt toggle then calls FlUI to refresh button states and the guide. A QFlow goes through
 * its questions in order: QPick stores a guess, QTick reveals it once the question's check holds,
 * and after a wait QTick advances to the next question.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        void ResetFl()
        {
            // Drops the seen salts, the cobalt-mix flag, the unknown sample and its quiz, so every
            // question check starts false again.
            _flSeen.Clear(); _flSawCobaltMix = false; _flCobalt = false; _flUnknown = -1; _flUQ = null;
            FlFresh();
            // Column 2 of each notebook row is the flame-colour cell, blanked back to a dash.
            for (int s = 0; s < _flRows.Count; s++) SetText(_flRows[s][2], "–");
            // Salt index 1 is selected by default, and it is the salt the first question asks
            // about.
            FlChoose(1);
            Note(_flMsg, "লবণ বেছে নিন। তারপর ১. তার পরিষ্কার করুন, ২. লবণে ডোবান, ৩. শিখায় ধরুন।", 0);
            SetExtents(5.4f, 3f);
            SetTitle(TableContent.PartLabels[6], Color.white);
            // The flow is restarted before FlUI so the guide reads the restarted state.
            QRestart(_flQ); FlUI();
        }

        void UpdateFl(float dt)
        {
            if (!_flRoot) return;
            // Only one flow ticks per frame: the unknown-sample quiz while it exists and is
            // unfinished, otherwise the main quiz.
            QTick(_flUQ != null && !_flUQ.Over ? _flUQ : _flQ, dt);

            // Cobalt glass slides in front of the flame or back aside.
            if (_flCobaltGlass)
            {
                // Target x is 0 with the glass on and -1.6 with it off; at 4 units per second the
                // slide takes about 0.4 s.
                Vector3 want = _flCobalt ? new Vector3(0f, 0f, -1f) : new Vector3(-1.6f, 0f, -1f);
                _flCobaltGlass.localPosition = Vector3.MoveTowards(_flCobaltGlass.localPosition, want, dt * 4f);
                // After switching off, the glass stays visible until it is within 0.01 units
                // (squared 1e-4) of its parked spot, so it is seen sliding away.
                _flCobaltGlass.gameObject.SetActive(_flCobalt || (_flCobaltGlass.localPosition - want).sqrMagnitude > 1e-4f);
            }

            // Wire walks along its waypoints.
            if (_flPath.Count > 1 && _flPathI < _flPath.Count - 1)
            {
                Vector3 a = _flPath[_flPathI], b = _flPath[_flPathI + 1];
                // Dividing by the segment length gives a steady 2.6 units per second; the 0.05
                // floor keeps a zero-length segment from dividing by zero and finishes it in about
                // 0.02 s.
                float d = Mathf.Max(0.05f, Vector3.Distance(a, b));
                _flPathT += dt * 2.6f / d;
                _flWire.localPosition = Vector3.Lerp(a, b, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_flPathT)));
                if (_flPathT >= 1f)
                {
                    _flPathI++; _flPathT = 0f;
                    // The callback is taken and nulled before it runs, so a callback that starts a
                    // new path and sets a fresh _flArrive keeps it.
                    if (_flPathI >= _flPath.Count - 1) { _flPath.Clear(); var f = _flArrive; _flArrive = null; f?.Invoke(); }
                }
            }

            // The wire counts as in the flame within about 0.22 units of FlFlameAt (squared
            // distance 0.05).
            bool inFlame = (_flWire.localPosition - FlFlameAt).sqrMagnitude < 0.05f;
            // Heat moves toward 1 only for a wire in the flame with _flHot >= 0; at 1.5 per second
            // a full rise or fall takes about 0.67 s.
            _flHeat = Mathf.MoveTowards(_flHeat, inFlame && _flHot >= 0 ? 1f : 0f, dt * 1.5f);
            // A _flHot of -2 becomes -1 once the wire has left the flame.
            if (_flHot == -2 && !inFlame) _flHot = -1;

            // Flame colour (cobalt glass hides sodium's yellow mask).
            Color c = FlFlameColor();
            StepTintFlame(_flFlame, dt, _clock, c, Color.Lerp(new Color(0.7f, 0.9f, 1f, 0.7f), new Color(1f, 1f, 1f, 0.9f), _flHeat * 0.5f));
            if (_flFlame?.outer) _flFlame.outer.localScale *= 1f + _flHeat * 0.35f;
            // The wire tip is tinted between grey and orange, flickering at 9 rad/s around 70%
            // orange.
            if (inFlame) TintColor(_flTipR, Color.Lerp(Hex("adb5bd"), Hex("ff922b"), 0.7f + 0.3f * Mathf.Sin(_clock * 9f)));

            // Orbit electron + occasional ground-state photon.
            if (_flE)
            {
                float r0, phX;
                // The electron jumps only when heat is above half and _flHot holds a sample index.
                if (_flHeat > 0.5f && _flHot >= 0)
                {
                    _flJump += dt / 1.6f;
                    float ph = _flJump % 1f;
                    // One cycle lasts 1.6 s: the orbit grows from 0.42 to 0.72 over phases 0 to
                    // 0.35, holds until 0.6, drops back by 0.8 and stays at 0.42 for the rest.
                    r0 = ph < 0.35f ? Mathf.Lerp(0.42f, 0.72f, ph / 0.35f)
                       : ph < 0.8f ? Mathf.Lerp(0.72f, 0.42f, Mathf.Clamp01((ph - 0.6f) / 0.2f)) : 0.42f;
                    // The flash runs only in the last fifth of the cycle; for example, ph 0.9
                    // gives flash 0.5, and the photon's x moves from 0.9 out to 1.3 as the flash
                    // fades.
                    float flash = ph >= 0.8f ? 1f - (ph - 0.8f) / 0.2f : 0f;
                    Color cc = Hex(FlHex[FlReal(_flHot)]);
                    TintColor(_flPhotonR, new Color(cc.r, cc.g, cc.b, flash * 0.9f * glowStrength));
                    _flPhoton.localPosition = new Vector3(0.9f + (1f - flash) * 0.4f, 0.3f, 0f);
                }
                else { r0 = 0.42f; TintColor(_flPhotonR, Color.clear); }
                // The angle comes from the shared clock at 2.2 rad/s, so the electron circles
                // whether the wire is hot or not.
                float ang = _clock * 2.2f;
                _flE.localPosition = new Vector3(Mathf.Cos(ang) * r0, Mathf.Sin(ang) * r0, 0f);
            }

            int col = _flHot >= 0 ? FlReal(_flHot) : -1;
            // Caption priority: when hot with a sample, show the flame colour (the mixed-wire
            // warning, a hidden name for sample 8, or the cobalt note for colour 7); otherwise a
            // moving note while _flBusy is set; otherwise the selected salt and the wire state.
            string label = _flHeat > 0.5f && col >= 0
                ? "শিখার রং: <b>" + (_flMixHot ? "মিশ্র (অপরিষ্কার তার!)" : _flHot == 8 ? "?? (রং দেখে চিনুন)"
                   : _flCobalt && col == 7 ? "বেগুনি: হলুদ আটকে গেছে, K ধরা পড়ল" : FlName[col]) + "</b>" + (_flCobalt ? " · কোবাল্ট কাচের ভেতর দিয়ে দেখা" : "")
                : _flBusy ? "তার নড়ছে..." : "বাছাই: <b>" + (_flPick == 8 ? "অজানা নমুনা ?" : FlSalt[_flPick]) + "</b> · তার " + (_flClean ? "পরিষ্কার" : "অপরিষ্কার") + (_flLoad >= 0 ? " · লবণ লাগানো" : "");
            SetText(_flCap, label);
        }

        void FlUI()
        {
            // Clean, dip and unknown pass _flBusy as the third argument; heat also passes true
            // while no salt is loaded; the cobalt toggle's second argument follows _flCobalt.
            ButtonState(_flCleanBtn, false, _flBusy);
            ButtonState(_flDip, false, _flBusy);
            ButtonState(_flHeatBtn, false, _flBusy || _flLoad < 0);
            ButtonState(_flCoBtn, _flCobalt, false);
            ButtonState(_flUnkBtn, _flPick == 8, _flBusy);
            ShowActions(_flCleanBtn, _flDip, _flHeatBtn, _flCoBtn, _flUnkBtn);

            // Uses the same flow precedence as UpdateFl: the unknown quiz first, while it is
            // unfinished.
            var q = _flUQ != null && !_flUQ.Over ? _flUQ : _flQ;
            if (q != null && !q.Over) QGuide(q);
            else
            {
                // With no unfinished quiz, step 0 is lit for a dirty empty wire, step 1 for a
                // clean empty wire and step 2 once salt is loaded, whatever the wire's
                // cleanliness.
                Guide(new[] { "১. তার পরিষ্কার করুন", "২. লবণে ডোবান", "৩. শিখায় ধরুন" }, !_flClean && _flLoad < 0 ? 0 : _flLoad < 0 ? 1 : 2);
                // Points at the button for that same next step.
                PointAll(new[] { _flLoad >= 0 ? _flHeatBtn : _flClean ? _flDip : _flCleanBtn }, null);
            }
            UpdateBadge();
        }

        /// <summary>
        /// Pick 8 is the unknown sample and gets its own text instead of an FlSalt entry.
        /// </summary>
        string FlBadge() => (_flPick == 8 ? "অজানা নমুনা" : FlSalt[_flPick]) + " · তার " + (_flClean ? "পরিষ্কার" : "অপরিষ্কার");

        void BuildFlControls(Transform content)
        {
            // Panel 1 · Salt chooser and quiz
            var p1 = VBox(content, 10f, "Flame Panel");
            // Nine choices: the eight FlSalt entries plus the unknown sample at index 8, matching
            // the _flPick == 8 checks elsewhere.
            var choices = new string[9];
            for (int i = 0; i < 8; i++) choices[i] = FlSalt[i];
            choices[8] = "অজানা নমুনা ?";
            _flPills = Choices(p1, "লবণ বেছে নিন", choices, 15f, FlChoose, out _);
            // Answer picks go to the unknown quiz while it is running, otherwise to the main quiz.
            _flAsk = MakeAsk(p1, "Flame Ask", 7, k => { if (_flUQ != null && !_flUQ.Over) QPick(_flUQ, k); else QPick(_flQ, k); });
            NoteCard(p1, out _flMsg);
            Pause(p1);

            // Panel 2 · Flame Controls
            _flCleanBtn = ActionButton("১. তার পরিষ্কার করুন", FlDoClean);
            _flDip = ActionButton("২. লবণে ডোবান", FlDoDip);
            _flHeatBtn = ActionButton("৩. শিখায় ধরুন", FlDoHeat);
            // Turning cobalt on while sample 7 is hot sets the flag the third question checks;
            // turning it off never clears that flag.
            _flCoBtn = ActionButton("কোবাল্ট কাচ", () => { _flCobalt = !_flCobalt; if (_flCobalt && _flHot == 7 && _flHeat > 0.5f) _flSawCobaltMix = true; FlUI(); });
            _flUnkBtn = ActionButton("অজানা নমুনা", () =>
            {
                // Random.Range with int arguments excludes the maximum, so the unknown is one of
                // indices 0 through 6.
                _flUnknown = UnityEngine.Random.Range(0, 7);
                FlChoose(8);
                Note(_flMsg, "নতুন অজানা নমুনা! তার পরিষ্কার করে, লবণে ডুবিয়ে শিখায় ধরুন, তারপর রং দেখে ধাতুটা চিনুন।", 0);
            });
            _ctrlRoots[6] = p1.gameObject;
        }

        void BuildFlInfo(Transform content)
        {
            var b = VBox(content, 12f, "Flame Info");
            InfoHeader(b, "বাড়তি · গ্রুপ ১ ও ২-এর ধাতু চেনা", TableContent.PartTags[6], "শিখা পরীক্ষা: শিখার রং দেখে ধাতু চেনা");

            var cap = InfoBlock(b, "Caption");
            _flCap = InfoText(cap, "", 16f, CInk, "Caption");

            var how = Block(b, "How", "কার্যপদ্ধতি");
            InfoText(how, "নাইক্রোম তার গাঢ় HCl-এ ডুবিয়ে শিখায় ধরুন, যতক্ষণ না শিখায় কোনো রং আসে (তার পরিষ্কার হলো)। ভেজা তারের মাথায় অল্প লবণ লাগান। বুনসেন শিখার বাইরের দিকে ধরে রং দেখুন।", 15f, CInk, "Body");

            var note = Block(b, "Notebook", "আপনার খাতা");
            GridRow(note, new[] { "লবণ", "গ্রুপ", "শিখার রং" }, true, out _);
            // Only the first seven salts get notebook rows, so _flRows indices match salt indices
            // 0 to 6.
            for (int i = 0; i < 7; i++)
            {
                GridRow(note, new[] { FlSalt[i], TableContent.Bn(FlGroup[i]), "–" }, false, out var row);
                _flRows.Add(row);
            }

            var why = Block(b, "Why", "ভেতরে কী ঘটছে");
            InfoText(why, "তাপ পেয়ে ধাতুর বাইরের ইলেকট্রন উঁচু শক্তিস্তরে লাফ দেয়। নিচে ফেরার সময় বাড়তি শক্তি নির্দিষ্ট রঙের আলো হয়ে বেরোয়। প্রতিটি ধাতুর শক্তিস্তরের ফাঁক আলাদা, তাই রংও আলাদা, যেন মৌলের আঙুলের ছাপ।", 15f, CInk, "Body");
            Memo(b);

            // Each question's chk reads state set by the experiment, and QTick reveals only once
            // it returns true; for example, question 2 needs salts 0, 1 and 2 all in _flSeen.
            _flQ = NewFlow(_flAsk, _flMsg, "শিখা পরীক্ষার সব প্রশ্ন শেষ! \"অজানা নমুনা\" দিয়ে নিজেকে যাচাই করুন।", () => FlUI(),
                new Qs { q = "NaCl শিখায় ধরলে শিখার রং কী হবে?", o = new[] { "সোনালি হলুদ", "সবুজ", "বেগুনি" }, c = 0,
                    how = "NaCl বেছে ১., ২., ৩. করুন।",
                    chk = () => _flSeen.Contains(1),
                    dock = () => new[] { _flLoad >= 0 ? _flHeatBtn : _flClean ? _flDip : _flCleanBtn },
                    panel = () => new[] { ChoiceAt(_flPills, 1) },
                    ex = "সোডিয়ামের উত্তেজিত ইলেকট্রন নিচে ফেরার সময় উজ্জ্বল হলুদ আলো দেয়। রাস্তার সোডিয়াম বাতিও এই রঙের।" },
                new Qs { q = "LiCl, NaCl আর KCl তিনটিই গ্রুপ ১-এর। এদের শিখার রং কি একই হবে?", o = new[] { "না, প্রতিটির রং আলাদা", "হ্যাঁ, একই গ্রুপ তাই একই রং" }, c = 0,
                    how = "তিনটি লবণই পরীক্ষা করুন (প্রতিবার তার পরিষ্কার করে)।",
                    chk = () => _flSeen.Contains(0) && _flSeen.Contains(1) && _flSeen.Contains(2),
                    dock = () => new[] { _flLoad >= 0 ? _flHeatBtn : _flClean ? _flDip : _flCleanBtn },
                    ex = "একই গ্রুপে রাসায়নিক ধর্ম একই রকম হলেও শক্তিস্তরের ফাঁক প্রতিটি মৌলের আলাদা, তাই শিখার রংও আলাদা: Li লাল, Na হলুদ, K বেগুনি।" },
                new Qs { q = "KCl-এ একটু NaCl মিশে থাকলে K আছে কিনা বোঝার উপায় কী?", o = new[] { "কোবাল্ট নীল কাচের ভেতর দিয়ে দেখা", "আরও বেশি তাপ দেওয়া", "পানি মিশিয়ে নেওয়া" }, c = 0,
                    how = "\"KCl + একটু NaCl\" শিখায় ধরে \"কোবাল্ট কাচ\" চালু করুন।",
                    chk = () => _flSawCobaltMix,
                    dock = () => new[] { _flCoBtn },
                    panel = () => new[] { ChoiceAt(_flPills, 7) },
                    ex = "কোবাল্ট কাচ হলুদ আলো শুষে নেয়, তাই Na-এর হলুদ আড়াল সরে যায় আর K-এর বেগুনি দেখা যায়।" });
            _panes[6] = b.gameObject;
        }

        QFlow NewFlow(Ask ask, TextMeshProUGUI msg, string fin, Action changed, params Qs[] list)
            => new QFlow { ask = ask, msg = msg, fin = fin, changed = changed, list = list };
        /// <summary>
        /// Resets the index, pick, reveal and timers, then redraws; a null flow is ignored.
        /// </summary>
        void QRestart(QFlow f) { if (f == null) return; f.i = 0; f.pick = -1; f.rev = false; f.tA = f.tWait = 0f; QShow(f); }
        void QShow(QFlow f)
        {
            if (f == null || f.ask == null) return;
            // Past the last question, only the finish text is shown.
            if (f.Over) { ShowAsk(f.ask, "সব অনুমান যাচাই শেষ!", f.fin, null, -1, -1); return; }
            var q = f.Cur;
            string head = "আগে অনুমান করুন · " + TableContent.Bn(f.i + 1) + "/" + TableContent.Bn(f.list.Length);
            // After a reveal, both the correct index and the pick are passed so both can be
            // marked.
            if (f.rev) { ShowAsk(f.ask, head, q.q, q.o, q.c, f.pick); return; }
            ShowAsk(f.ask, head, q.q, q.o, -1, -1);
            // With a pick but no reveal, the chosen pill stays lit and every option is locked
            // against a second answer.
            if (f.pick < 0) return;
            for (int i = 0; i < f.ask.opts.Count; i++)
            {
                SetPillOn(f.ask.opts[i], i == f.pick);
                if (f.ask.opts[i].button) f.ask.opts[i].button.interactable = false;
            }
        }

        void QPick(QFlow f, int k)
        {
            // Only the first pick on each question counts.
            if (f == null || f.Over || f.pick >= 0) return;
            f.pick = k; f.tA = 0f;
            QShow(f);
            Note(f.msg, "অনুমান জমা হলো। এবার যাচাই করুন: " + f.Cur.how, 0);
            f.changed?.Invoke();
        }

        void QTick(QFlow f, float dt)
        {
            if (f == null || f.Over) return;
            // After a reveal, tWait counts down; when it runs out the flow moves to the next
            // question and clears the pick and reveal.
            if (f.tWait > 0f)
            {
                f.tWait -= dt;
                if (f.tWait > 0f) return;
                f.i++; f.pick = -1; f.rev = false;
                QShow(f); f.changed?.Invoke();
                return;
            }
            // Nothing happens until a guess is made; tA counts the time since the guess.
            if (f.pick < 0 || f.rev) return;
            f.tA += dt;
            var q = f.Cur;
            // A question without chk reveals on the first tick after the pick.
            if (q.chk != null && !q.chk()) return;
            f.rev = true;
            bool ok = f.pick == q.c;
            QShow(f);
            Note(f.msg, (ok ? "<b>ঠিক অনুমান!</b> " : "<b>অনুমান মেলেনি।</b> ") + q.ex, ok ? 1 : 2);
            if (ok) Celebrate(new Vector3(0f, 1.2f, 0f));
            q.after?.Invoke();
            // The wait is at least 0.5 s, even when q.wait is zero or negative.
            f.tWait = Mathf.Max(0.5f, q.wait);
            f.changed?.Invoke();
        }

        void QGuide(QFlow f)
        {
            if (f == null) return;
            if (f.Over) { Guide(new[] { "সব অনুমান যাচাই শেষ" }, 1); PointAll(null, null); return; }
            var q = f.Cur;
            var steps = new[] { "ওপরের প্রশ্নের উত্তর দিন", q.how, "ফলাফল পড়ুন" };
            // Step 0 points at the answer options, step 1 at the question's dock buttons and panel
            // items, and step 2 clears the pointers.
            if (f.pick < 0) { Guide(steps, 0); PointPanel(AskTargets(f.ask, q.o.Length)); return; }
            if (!f.rev) { Guide(steps, 1); PointAll(q.dock?.Invoke(), q.panel?.Invoke()); return; }
            Guide(steps, 2); PointAll(null, null);
        }

        /// <summary>
        /// Collects up to n option buttons that exist and are active; a null Ask gives an empty
        /// array.
        /// </summary>
        static RectTransform[] AskTargets(Ask a, int n)
        {
            var list = new List<RectTransform>();
            if (a != null)
                for (int i = 0; i < n && i < a.opts.Count; i++)
                    if (a.opts[i].button && a.opts[i].button.gameObject.activeSelf) list.Add((RectTransform)a.opts[i].button.transform);
            return list.ToArray();
        }

        void BuildPuffs(Transform parent, int n)
        {
            var pool = Node("Puffs", parent, false).transform;
            var mat = Unlit("puff", Color.white, false, null);
            // All n puffs share one material and start hidden.
            for (int i = 0; i < n; i++)
            {
                var r = Ball(pool, "Puff", 0.5f, () => mat, false);
                var mf = r.GetComponent<MeshFilter>(); if (mf) mf.sharedMesh = AtomMesh;
                r.gameObject.SetActive(false);
                _puffs.Add(new Puff { r = r });
            }
        }

        void PuffAt(Vector3 p, Vector3 v, Color c, float size, float life, float drag = 0.99f, float grow = 1.6f)
        {
            if (_puffs.Count == 0) return;
            Puff pick = null;
            // The search starts at the rotating cursor for a free puff; if every puff is busy, the
            // one at the cursor is reused.
            for (int k = 0; k < _puffs.Count && pick == null; k++)
            {
                var cc = _puffs[(_puffNext + k) % _puffs.Count];
                if (!cc.on) pick = cc;
            }
            if (pick == null) pick = _puffs[_puffNext % _puffs.Count];
            // The cursor advances by one on each call, whichever puff was taken.
            _puffNext = (_puffNext + 1) % _puffs.Count;
            if (!pick.r) return;
            pick.on = true; pick.v = v; pick.c = c; pick.size = size;
            pick.life = pick.max = life; pick.drag = drag; pick.grow = grow;
            pick.r.transform.localPosition = p;
            pick.r.transform.localScale = Vector3.one * size;
            pick.r.gameObject.SetActive(true);
            TintColor(pick.r, c);
        }

        void StepPuffs(float dt)
        {
            if (dt <= 0f) return;
            foreach (var p in _puffs)
            {
                if (!p.on || !p.r) continue;
                p.life -= dt;
                if (p.life <= 0f) { p.on = false; p.r.gameObject.SetActive(false); continue; }
                p.r.transform.localPosition += p.v * dt;
                // Drag is given per 1/60 s, so it is raised to dt*60 to keep the slowdown
                // independent of frame rate; for example, 0.99 over one second leaves about 0.55
                // of the speed.
                p.v *= Mathf.Pow(p.drag, dt * 60f);
                // t runs from 1 at spawn to 0 at expiry, so the scale grows from size to
                // size*(1+grow), which is 2.6 times for grow 1.6.
                float t = p.life / p.max;
                p.r.transform.localScale = Vector3.one * (p.size * (1f + p.grow * (1f - t)));
                // The alpha factor stays 1 until t drops below 0.625 (1/1.6), then falls linearly
                // to 0.
                TintColor(p.r, Fade(p.c, Mathf.Min(1f, t * 1.6f)));
            }
        }

        void ClearPuffs()
        {
            foreach (var p in _puffs) { p.on = false; if (p.r) p.r.gameObject.SetActive(false); }
        }

        MeshRenderer Box(Transform parent, string objName, Material mat, Vector3 pos, Vector3 scale)
            => Solid(parent, objName, BoxMesh, mat, pos, scale, Quaternion.identity);

        MeshRenderer Cyl(Transform parent, string objName, Material mat, Vector3 pos, Vector3 scale, Quaternion rot)
            => Solid(parent, objName, CylMesh, mat, pos, scale, rot);

        // A chain of rounded rods through the points.
        void Rods(Transform parent, string objName, Material mat, float thick, params Vector3[] pts)
        {
            // Each consecutive pair of points gets a rod, and only interior points get joint
            // balls, so n points give n-1 rods and n-2 joints.
            for (int i = 0; i < pts.Length - 1; i++)
            {
                var r = MeshObj(parent, objName, CylMesh, mat);
                Rod(r.transform, pts[i], pts[i + 1], thick);
                if (i != 0)
                    Ball(parent, objName + " Joint", thick * 0.5f, () => mat, false).transform.localPosition = pts[i];
            }
        }

        // Tag and label helpers for common cases
        TextMeshPro Tag3D(Transform parent, string text, Color c, float size, Vector3 pos)
        {
            var t = Label(parent, text, c, size * 1.3f, "Tag");
            // The position is applied only while _fresh is true.
            if (_fresh) t.transform.localPosition = pos;
            return t;
        }

        // Glowing sphere
        MeshRenderer Glowing(Transform parent, string objName, float r, Color c, float emission)
        {
            // The material name is built from the colour through Key.
            var node = Ball(parent, objName, r, () => Lit("glowball_" + Key(c), c, 0.6f, 0f, c * emission), false);
            var mf = node.GetComponent<MeshFilter>();
            if (mf) mf.sharedMesh = AtomMesh;
            return node;
        }

        /// <summary>
        /// A quadratic ease in and out: 2t² up to one half, mirrored after; for example, 0.25 gives
        /// 0.125 and 0.75 gives 0.875.
        /// </summary>
        static float Ease01(float t) => t < 0.5f ? 2f * t * t : 1 - Mathf.Pow(-2f * t + 2f, 2f) * 0.5f;

        static Vector3 Along(IList<Vector3> pts, float s, out float total)
        {
            total = 0f;
            for (int i = 0; i < pts.Count - 1; i++) total += Vector3.Distance(pts[i], pts[i + 1]);
            // When all points coincide the first point is returned, so at least one point is
            // required.
            if (total <= 0f) return pts[0];
            // s wraps into [0, total), even when negative; for example, total 10 and s -3 give 7.
            s = ((s % total) + total) % total;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                float d = Vector3.Distance(pts[i], pts[i + 1]);
                if (s <= d) return Vector3.Lerp(pts[i], pts[i + 1], s / d);
                s -= d;
            }
            return pts[pts.Count - 1];
        }

        void ClearFoRefs()
        {
            _foMoves.Clear();
            _foMP = _foNP = null;
            _foAsk = null; _foGo = _foReset = null; _foQ = null;
            for (int i = 0; i < 3; i++) { _foM[i] = _foN[i] = null; }
        }

        /// <summary>
        /// Euclid's algorithm: Gcd(12, 8) goes to Gcd(8, 4), then Gcd(4, 0), giving 4.
        /// </summary>
        static int Gcd(int a, int b) => b == 0 ? a : Gcd(b, a % b);
        // Valence from the group number: groups 1, 2 and 13 give g (13 gives 3), the rest 18 - g.
        static int FoVal(int g) => g <= 2 ? g : g == 13 ? 3 : 18 - g;
        /// <summary>
        /// Counts of 0 or 1 get no subscript, so 1 and 2 print as Mg then
        /// Cl&lt;sub&gt;2&lt;/sub&gt;.
        /// </summary>
        static string FoSub(int n) => n <= 1 ? "" : "<sub>" + n + "</sub>";

        string FoFormula(int nM, int nN) => FoMet[_foMi] + FoSub(nM) + FoNon[_foNi] + FoSub(nN);

        // Core with a shell, the pinned-down electrons and empty places per atom
        FoAtom FoMakeAtom(Transform parent, string nm)
        {
            var a = new FoAtom { root = Node(nm, parent, false).transform };
            a.coreR = Ball(a.root, "Core", 0.5f, () => Lit("fo_core", Color.white, 0.35f, 0.05f, Color.black), false);
            var mf = a.coreR.GetComponent<MeshFilter>(); if (mf) mf.sharedMesh = AtomMesh;
            a.core = a.coreR.transform;
            a.ring = FaceRing(Ring(a.root, "Shell", 1f, 0.012f, Hex("5c7cfa"))).transform;
            var eMat = Lit("fo_electron", Hex("ffe066"), 0.6f, 0f, Hex("ffd43b") * 0.8f);
            var holeMat = Lit("fo_hole", Hex("f1f3f5"), 0.4f, 0f, Hex("ffffff") * 0.15f);
            // Each atom gets eight electron markers and eight empty-place markers, one of each per
            // outer-shell slot.
            for (int k = 0; k < 8; k++)
            {
                a.eR[k] = Ball(a.root, "Electron", 0.075f, () => eMat, false);
                a.e[k] = a.eR[k].transform;
                a.hole[k] = Torus(a.root, "Empty Place", 0.075f, 0.014f, holeMat, Vector3.zero, Quaternion.Euler(90f, 0f, 0f)).transform;
            }
            a.label = Flat(Label(a.root, "", Color.white, 4.4f, "Symbol"));
            a.label.fontStyle = FontStyles.Bold;
            return a;
        }

        void BuildFoStage()
        {
            _foRoot = Node("Formula Model", _view, false).transform;
            _foRoot.localPosition = FoOff;
            var parent = _foRoot;
            // Three metal atoms and three non-metal atoms are built up front.
            for (int i = 0; i < 3; i++) { _foM[i] = FoMakeAtom(parent, "Metal Atom " + i); _foN[i] = FoMakeAtom(parent, "Non-metal Atom " + i); }
            _foFly = Ball(parent, "Moving Electron", 0.085f, () => Lit("fo_electron", Hex("ffe066"), 0.6f, 0f, Hex("ffd43b") * 0.8f), false).transform;
            _foFly.gameObject.SetActive(false);
            // One big floating formula
            _foBig = Label(parent, "", Hex("ffe066"), 9f, "Formula");
            _foBig.fontStyle = FontStyles.Bold;
            _foBig.gameObject.SetActive(false);
            Label(parent, "ধাতু", Hex("ffc078"), 3.4f, "Metal Tag").transform.localPosition = new Vector3(-2.5f, 4.3f, 0f);
            Label(parent, "অধাতু", Hex("a5d8ff"), 3.4f, "Non-metal Tag").transform.localPosition = new Vector3(2.5f, 4.3f, 0f);
            Realize(parent);
        }

        // Slot k of n on a ring, starting at the top and going round clockwise.
        static Vector3 FoSlot(int k, int n, float ringR)
        {
            // The angle starts at π/2 (the top) and decreases with k, which runs clockwise; for
            // example, slot 1 of 4 lands at (r, 0).
            float th = Mathf.PI / 2f - k * 2f * Mathf.PI / n;
            return new Vector3(Mathf.Cos(th) * ringR, Mathf.Sin(th) * ringR, 0f);
        }
    }
}
