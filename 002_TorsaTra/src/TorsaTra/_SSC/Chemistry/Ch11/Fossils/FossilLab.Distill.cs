/*
 * Builds and runs the fractional-distillation part of the lab. BuildDistillControls and
 * BuildDistillInfo create the control panel and the reading pane and register both under Part. The
 * shared _fd fields hold the state: heating on or off, the selected fraction, fill progress and a
 * one-shot "all separated" latch. DistillUI refreshes the text and pills from that state after
 * every click. UpdateDistill animates each frame: the flame, cup levels, rising vapour, tray tint
 * and halo. ResetDistill restores the defaults, and DistillGuide picks the next hint from the same
 * state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using static TorsaTra._SSC.Chemistry.Ch11.Fossils.FossilContent;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    public partial class FossilLab
    {
        // ==========================================================
        //  Part 1 – Crude-oil refining (fractional distillation)
        //  Oil is heated to vapour; the rising vapour crosses a tall
        //  column that is hotter at the bottom and cooler at the top.
        //  Each fraction condenses and is drawn off at its own height:
        //  lighter (gas) at the top, heavier and less volatile lower
        //  down, down to tar at the base.
        // ==========================================================

        void BuildDistillControls(Transform content)
        {
            RectTransform p = VBox(content, 10f, "Distill Panel");

            // The callback flips _fdOn before updating the switch and text, so the switch and
            // DistillUI both see the new state.
            _fdHeat = Switch(p, "চুল্লিতে তাপ দিন", () => { Done("d_heat"); _fdOn = !_fdOn; SetSwitch(_fdHeat, _fdOn); DistillUI(); });

            Section(p, "কোন অংশ দেখবেন?");
            // Pill index i is the Fractions index, which _fdSel, the tray tint and TrayY all
            // share.
            _fdPick = PillFlow(p, "Fraction Buttons", Fractions.Length, 1, 14f, i => { Done("d_pick"); _fdSel = i; DistillUI(); });
            for (int i = 0; i < Fractions.Length; i++)
            {
                SetPillText(_fdPick[i], Fractions[i].name);
            }

            // Details of the selected fraction: boiling point,
            // carbons in the molecule and a typical use.
            var info = Card(p, "Fraction Card", CPanelCard, 12f, new RectOffset(12, 12, PmCount, 12), 6f);
            SectionHeader(info, "অংশের পরিচয়", "");
            _fdRead = InfoText(info, "", 16f, CInk, "Values");

            NoteCard(p, out _fdMsg);
            _fdAsk = MakeAsk(p, "Distill Ask", DQuiz, null);
            Pause(p);
            // Storing the panel under Part links this panel to this lab part; BuildDistillInfo
            // does the same with _panes.
            _ctrlRoots[Part] = p.gameObject;
        }

        void BuildDistillInfo(Transform content)
        {
            RectTransform p = VBox(content, 12f, "Distill Info");
            InfoHeader(p, "পেট্রোলিয়াম পরিশোধন", PartTags[1], "স্ফুটনাঙ্ক অনুযায়ী আলাদা হওয়া");

            var intro = InfoBlock(p, "Intro");
            InfoText(intro, "খনি থেকে তোলা <b>অপরিশোধিত তেল</b> বিভিন্ন হাইড্রোকার্বনের মিশ্রণ, সরাসরি ব্যবহারযোগ্য নয়। চুল্লিতে গরম করে বাষ্প লম্বা <b>আংশিক পাতন কলামের</b> নিচে পাঠানো হয়। কলামের নিচে তাপমাত্রা বেশি, উপরে কম; তাই প্রতিটি উপাদান তার স্ফুটনাঙ্ক অনুযায়ী ভিন্ন উচ্চতায় ঠান্ডা হয়ে তরল হয়।", 18f, CInk, "Body");

            // Each row holds three cells (name, boiling point, carbons) in the same order as the
            // table headers.
            var rows = new string[Fractions.Length][];
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = new[] { Fractions[i].name, Fractions[i].bp, Fractions[i].carbons };
            }
            Table(p, "Fraction Table", "পেট্রোলিয়ামের অংশসমূহ", new[] { "অংশ", "স্ফুটনাঙ্ক", "কার্বন সংখ্যা" }, rows, 1.3f);

            PointCards(p, DPoints);
            ExampleCards(p, DExamples);
            _panes[Part] = p.gameObject;
        }
        void ResetDistill()
        {
            // Clearing _fdFull lets the completion note and confetti fire again on the next run;
            // _fdSel = 3 selects the fourth fraction by default.
            AskReset(_fdAsk); _fdOn = false; _fdFull = false; _fdFill = 0f; _fdSel = 3;
            SetSwitch(_fdHeat, false);
            Note(_fdMsg, "", 0);
            DistillUI();
        }

        void DistillUI()
        {
            // _fdSel must be a valid Fractions index, or the lookup throws.
            Fraction f = Fractions[_fdSel];
            // The pill loop is skipped while _fdPick is unassigned; the text updates below still
            // run.
            if (_fdPick != null)
            {
                for (int i = 0; i < _fdPick.Count; i++)
                {
                    SetPillOn(_fdPick[i], i == _fdSel);
                }
            }
            SetText(_fdRead, "<b>" + f.name + "</b><br>স্ফুটনাঙ্ক: " + f.bp + "<br>অণুতে কার্বন: " + f.carbons + "টি<br>ব্যবহার: " + f.use);
            SetLabel(_fdTitle, _fdOn ? "আংশিক পাতন চলছে" : "পেট্রোলিয়ামের আংশিক পাতন কলাম", CLabel);
            ShowTip(_fdOn
                ? "<b>" + f.name + "</b> জমছে " + f.bp + " অংশে। উপরের অংশ ঠান্ডা, তাই হালকা অণু উপরে জমে।"
                : "চুল্লি চালু করলে অপরিশোধিত তেলের বাষ্প কলামে উঠবে।");
            UpdateBadge();
        }

        void UpdateDistill(float dt, float raw)
        {
            float t = Time.time;
            if (_fdFire)
            {
                _fdFire.gameObject.SetActive(_fdOn);
                // The flame's height flickers between 0.4 and 0.6 as a 13 rad/s sine.
                if (_fdOn) _fdFire.localScale = new Vector3(0.5f, 0.5f + 0.1f * Mathf.Sin(t * 13f), 0.05f);
            }
            if (_fdOn && dt > 0f)
            {
                // Fill rises by dt/12, so 12 seconds of heating fill it from 0 to 1 (dt 0.02 adds
                // about 0.0017). With heating off, fill freezes at its current value.
                _fdFill = Mathf.Min(1f, _fdFill + dt / 12f);
                // _fdFull latches so the note, flash and confetti happen once until ResetDistill
                // clears it.
                if (_fdFill >= 1f && !_fdFull)
                {
                    _fdFull = true;
                    Note(_fdMsg, "<b>সব অংশ আলাদা হলো!</b> উপর থেকে নিচে: পেট্রোলিয়াম গ্যাস, পেট্রোল, ন্যাপথা, কেরোসিন, ডিজেল, প্যারাফিন মোম আর পিচ।",
                        1);
                    ShowFlash("আংশিক পাতন", "স্ফুটনাঙ্ক অনুযায়ী পৃথকীকরণ", 2.4f);
                    Celebrate(new Vector3(1.75f, 0.3f, 0f));
                }
            }
            for (int i = 0; i < _fdCups.Count; i++)
            {
                // i*5%6 staggers the cups: for i = 0..5 it gives 0,5,4,3,2,1. At full fill the
                // levels are 0.55, 0.95, 0.87, 0.79, 0.71 and 0.63.
                _fdCups[i].Level(_fdFill * (0.55f + 0.08f * (i * 5 % 6)));
            }
            foreach (Vapour v in _fdVap)
            {
                if (!v.t)
                {
                    continue;
                }
                // SetActive is called only when the state actually changes, not every frame.
                if (v.t.gameObject.activeSelf != _fdOn)
                {
                    v.t.gameObject.SetActive(_fdOn);
                }
                if (!_fdOn)
                {
                    continue;
                }
                // k from 0 to 1 lifts the vapour from the column base to just above its tray. From
                // 1 to 1.35 it slides toward x = 0.55 and shrinks to nothing. Past 1.35 it
                // restarts at the base at a new random x. At k = 1.175, x is halfway to 0.55 and
                // the scale is 0.07.
                v.k += dt * v.speed;
                float lvl = TrayY(v.f);
                float yBottom = -1.45f;
                float yTop = lvl + 0.12f;
                float surface = Mathf.Lerp(yBottom, yTop, Mathf.Clamp01(v.k));
                if (v.k > 1.35f)
                {
                    v.k = 0f;
                    v.x = UnityEngine.Random.Range(-0.45f, 0.45f);
                }
                bool cond = v.k > 1f;
                v.t.localPosition = new Vector3(
                    cond ? Mathf.Lerp(v.x, 0.55f, (v.k - 1f) / 0.35f) : v.x + Wave(t, 3f, 0.05f, v.z * 9f), surface, v.z);
                v.t.localScale = Vector3.one * 0.14f * (cond ? 1f - (v.k - 1f) / 0.35f : 1f);
            }
            for (int i = 0; i < _fdTrays.Count; i++)
            {
                // Trays are indexed like Fractions. The selected tray's emission pulses between
                // 0.4 and 0.8 of its colour, and the others stay at 0.15.
                Color base0 = Hex(Fractions[i].hex);
                if (_fdTrays[i])
                {
                    Tint(_fdTrays[i], base0, base0 * (i == _fdSel ? 0.6f + 0.2f * Mathf.Sin(t * 4f) : 0.15f));
                }
            }
            if (_fdHalo)
            {
                // The halo follows the selected fraction's tray height.
                _fdHalo.localPosition = new Vector3(0f, TrayY(_fdSel), -0.3f);
                _fdHalo.localScale = Vector3.one * (1.4f + 0.1f * Mathf.Sin(t * 3f));
            }
        }

        string DistillBadge()
        {
            return (_fdOn ? "পাতন চলছে · " : "") + Fractions[_fdSel].name;
        }
        void DistillGuide()
        {
            // Hints go in order: heat first (unless the run already finished), then pick a
            // fraction, then the quiz. When AskGuide returns false, the hint is cleared with
            // "none".
            if (!_fdOn && !_fdFull)
            {
                Hint("d_heat*", null, RowOf(_fdHeat));
            }
            else if (!_gDone.Contains("d_pick"))
            {
                Hint("d_pick", null, FlowOf(_fdPick));
            }
            else if (!AskGuide(_fdAsk))
            {
                Hint("none");
            }
        }
    }
}
