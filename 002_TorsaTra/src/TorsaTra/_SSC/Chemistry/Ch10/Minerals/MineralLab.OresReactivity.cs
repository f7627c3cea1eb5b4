/*
 * Builds and drives two interactive stages of a partial MonoBehaviour lab, each made of a 3D
 * stage, a control panel, an info pane, a reset, a UI refresh, a per-frame update, a badge string
 * and a guide hint. In the ore stage, clicking a sample pill sets _orSel, and OresDecide records a
 * verdict in _orState. In the reactivity stage, clicking a metal sets _rxSel, and ReactivityPick
 * marks _rxDone and sets _rxShow to choose the visible demo. Each click handler ends in its UI
 * method to repaint pills, counts and labels, while the Update methods read the same fields every
 * frame to animate the scene. Build methods must run before Update or UI, which guard their
 * transforms and pill lists with null checks.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    /// <summary>
    /// "খনিজ সম্পদ" — Chapter 10 lab.
    ///   Ores: specimens under a hand lens; decide which are real ores and see the metal each
    ///         yields; crust abundance column
    ///   Reactivity: series bars; click each metal to match the extraction method;
    ///         electrolysis / carbon reduction / self-reduction / native metal demos
    /// </summary>
    public partial class MineralLab : MonoBehaviour
    {
        #region Ores

        void BuildOresStage()
        {
            // The ore model is parented under _view, and its root is kept so the stage can be
            // found again.
            _orRoot = Node("Ore Model", _view, true).transform;
            var r = _orRoot;
            BenchTop(r, new Vector3(0, -1.7f, 0), new Vector3(7.6f, 0.16f, 2.2f));

            // Sample tray displaying all the specimens
            Box(r, "Sample Tray", new Vector3(-0.6f, -1.58f, 0), new Vector3(5.2f, 0.08f, 1), Hex("495057"));

            // One lump per mineral, lined up
            for (int i = 0; i < MineralContent.Minerals.Length; i++)
            {
                var m = MineralContent.Minerals[i];
                // Samples sit 0.95 apart starting at x = -3.0, so sample 0 is at -3.0 and sample 4
                // at 0.8. This home is stored so UpdateOres can lerp a deselected rock back to it.
                var home = new Vector3(-3.0f + i * 0.95f, -1.32f, 0);
                // The holder, not the lumps, is what UpdateOres moves, scales and spins, so both
                // lumps travel together.
                var holder = Node("Sample " + m.name, r);
                holder.transform.localPosition = home;
                // The second, smaller lump is darkened to 90% of the mineral colour. The shiny
                // flag is passed as 1 or 0 to both lumps.
                Rock(holder.transform, "Lump", Vector3.zero, 0.42f, Hex(m.hex), m.shiny ? 1 : 0);
                Rock(holder.transform, "Lump 2", new Vector3(0.14f, -0.05f, 0.1f), 0.24f,
                    Hex(m.hex) * 0.9f, m.shiny ? 1 : 0);
                // Name tags hang under the home position and are not parented to the holder, so
                // they stay on the tray when the rock flies to the pedestal.
                Tag3D(r, m.name, home + new Vector3(0, -0.42f, -0.55f), CMuted, 1.6f, "Name " + (i + 1));
                // _orRocks and _orHome are filled in the same order as MineralContent.Minerals, so
                // an index into either matches a mineral and a slot of _orState.
                _orRocks.Add(holder.transform);
                _orHome.Add(home);
            }

            // The selected specimen moves onto the pedestal under the lens
            Cyl(r, "Pedestal", OrStage + new Vector3(0, -0.55f, 0), 0.45f, 0.12f, Hex("adb5bd"));
            // The magnifier is stored because UpdateOres sways its position every frame around
            // OrStage.
            _orLens = Node("Magnifier", r).transform;
            _orLens.localPosition = OrStage + new Vector3(0, 0.25f, -0.5f);
            // The rim is rotated 90 degrees about X so the ring faces the viewer.
            Ring(_orLens.transform, "Lens Rim", 0.62f, 0.05f, Hex("ffd43b"), false)
                .transform.localRotation = Quaternion.Euler(90, 0, 0);
            Cyl(_orLens.transform, "Handle", new Vector3(0.55f, -0.75f, 0), 0.06f, 0.7f, Hex("5c3d2e"))
                .transform.localRotation = Quaternion.Euler(0, 0, 35);

            // The extracted metal appears as an ingot beside the tray
            _orIngotR = Ingot(r, "Metal Ingot", new Vector3(1.55f, -1.4f, 0), new Vector3(0.7f, 0.28f, 0.4f), Color.white);
            _orIngot = _orIngotR.transform;
            // The metal label starts empty and is filled by OresUI with the metal name, a
            // non-metal note or a question mark.
            _orIngotL = Tag3D(r, "", new Vector3(1.55f, -0.95f, 0), Hex("ffe066"), 2f, "Metal Label");

            // Crust abundance column
            var col = Node("Crust Column", r); col.transform.localPosition = new Vector3(3.1f, -1.6f, 0);
            // acc is the running height of the stacked segments, so each segment is centred at acc
            // + h/2 on top of the previous one.
            float acc = 0;
            for (int i = 0; i < MineralContent.CrustPct.Length; i++)
            {
                // Height is proportional to the crust percentage, with 100% mapping to 2.9 units.
                // For example, 46% gives h = 2.9 * 0.46 = 1.334, centred at acc + 0.667.
                float h = 2.9f * MineralContent.CrustPct[i] / 100f;
                var seg = Cyl(col.transform, "Crust " + MineralContent.CrustName[i],
                    new Vector3(0, acc + h * 0.5f, 0), 0.32f, h, Hex(MineralContent.CrustHex[i]),
                    Hex(MineralContent.CrustHex[i]) * 0.15f);
                _orCrust.Add(seg.transform);
                // Segments under 4% get no text, because their height (under 0.116 units) is too
                // small to carry a label without overlap.
                if (MineralContent.CrustPct[i] >= 4)
                    Tag3D(col.transform, MineralContent.CrustName[i] + " " +
                        MineralContent.Num(MineralContent.CrustPct[i], 1) + "%",
                        new Vector3(-0.95f, acc + h * 0.5f, 0), CInk, 1.5f, "Crust Label " + (i + 1));
                acc += h;
            }
            // The column title sits 0.25 above the top of the last segment, using the final acc.
            Tag3D(col.transform, "ভূত্বক", new Vector3(0, acc + 0.25f, 0), CMuted, 1.7f, "Crust Title");

             // The title text is left empty here and is filled by OresUI with the selected
             // mineral's name and formula.
             _orTitle = Label(r, "", CLabel, 3.4f, "Name Label", false);
            _orTitle.transform.localPosition = new Vector3(0, 2.0f, 0);
            // _result3D is shared with the reactivity stage, which assigns its own label when it
            // builds.
            _result3D = ResultLabel(r, 1.6f, 9f);
        }

        void BuildOresControls(Transform content)
        {
            var p = VBox(content, 10f, "Ores Panel");
            Section(p, "নমুনা বেছে নিন");
            // Picking a sample records the "o_pick" step and moves the selection. If that sample
            // was already solved as an ore, the ingot timer jumps straight to 1 so the ingot shows
            // at full size without replaying the grow animation.
            _orPick = PillFlow(p, "Sample Buttons", MineralContent.Minerals.Length, 1, 15f, i =>
            {
                Done("o_pick");
                _orSel = i;
                _orIngotT = _orState[i] == 1 && MineralContent.Minerals[i].ore ? 1f : 0f;
                Note(_orMsg, "");
                OresUI();
            });
            // Pill order follows MineralContent.Minerals, which keeps pill i, _orState[i] and
            // _orRocks[i] in step.
            for (int i = 0; i < MineralContent.Minerals.Length; i++) SetPillText(_orPick[i], MineralContent.Minerals[i].name);

            _orDecide = Card(p, "Decide Card", CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 8);
            InfoText(_orDecide, "<b>আপনার রায়:</b> এই নমুনা থেকে কি লাভজনকভাবে ধাতু নিষ্কাশন করা যায়?", 16, CInk, "Question");
            var yn = VBox(_orDecide, 6f, "Decide Buttons");
            _orYesNo = new List<Pill>();
            // Index 0 is the "yes, an ore" answer and index 1 is "no". OresUI relies on this order
            // when it compares (i == 0) with the mineral's ore flag.
            string[] ynl = { "হ্যাঁ, এটি আকরিক", "না, এটি আকরিক নয়" };
            for (int i = 0; i < 2; i++)
            {
                // k copies the loop variable so each lambda keeps its own index rather than
                // sharing the final value of i.
                int k = i;
                var pl = MakePill(yn, ynl[i], 1, () => OresDecide(k == 0));
                WidePill(pl);
                _orYesNo.Add(pl);
            }
            NoteCard(p, out _orMsg);
            var pg = Card(p, "Progress", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 4);
            _orCount = InfoText(pg, "", 16, CInk, "Count");
            _orAsk = MakeAsk(p, "Ores Ask", MineralContent.OQuiz);
            Pause(p);
            // The panel is registered under the current Part so the caller can show or hide it
            // with the matching stage.
            _ctrlRoots[Part] = p.gameObject;
        }

        void BuildOresInfo(Transform content)
        {
            var p = VBox(content, 12f, "Ores Info");
            InfoHeader(p, "খনিজ সম্পদ", MineralContent.PartTags[0], "সব আকরিক খনিজ, সব খনিজ আকরিক নয়");
            var intro = InfoBlock(p, "Intro");
            InfoText(intro,
                "মাটির উপরিভাগে বা তলদেশে যেসব পদার্থ থেকে ধাতু বা অধাতু সংগ্রহ করা হয় সেগুলো <b>খনিজ</b>। " +
                "যে খনিজ থেকে <b>লাভজনকভাবে</b> ধাতু নিষ্কাশন করা যায় তাকে <b>আকরিক</b> বলে। " +
                "কাদামাটিতে অ্যালুমিনিয়াম আছে, কিন্তু লাভজনকভাবে বের করা যায় না, তাই এটি খনিজ, আকরিক নয়।",
                18f, CInk, "Body");
            Table(p, "Rock Table", "শিলা তিন প্রকার", MineralContent.OHead, MineralContent.ORows, 1f);
            PointCards(p, MineralContent.OPoints);
            ExampleCards(p, MineralContent.OExamples);

            // The info pane is stored under the same Part key as the controls.
            _panes[Part] = p.gameObject;
        }

        void ResetOres()
        {
            AskReset(_orAsk);
            // _orState uses 0 for untried, 1 for correctly identified and 2 for a wrong answer.
            // Reset clears every sample to 0.
            for (int i = 0; i < _orState.Length; i++) _orState[i] = 0;
            _orSel = 0;
            // Zeroing the timer keeps the ingot hidden, because UpdateOres only grows it while the
            // value is strictly between 0 and 1.
            _orIngotT = 0;
            Note(_orMsg, "");
            OresUI();
        }

        void OresDecide(bool sayOre)
        {
            var m = MineralContent.Minerals[_orSel];
            // A solved sample ignores further answers. A sample marked wrong (state 2) can be
            // answered again.
            if (_orState[_orSel] == 1) return;
            Done("o_decide");
            bool ok = sayOre == m.ore;
            // A wrong verdict stores 2 and a right one stores 1. Only state 1 counts toward the
            // progress total.
            _orState[_orSel] = ok ? 1 : 2;
            // 0.001 starts the ingot animation. UpdateOres adds raw * 1.5 per frame until the
            // value reaches 1, which takes about two thirds of a second of raw time. Non-ores
            // leave the timer at 0, so no ingot appears.
            if (ok && m.ore) _orIngotT = 0.001f;
            Note(_orMsg, (ok ? "<b>ঠিক!</b> " : "<b>মেলেনি।</b> ") + m.why, ok ? 1 : 2);
            if (ok) ShowFlash(m.ore ? m.name + " = আকরিক" : m.name + " আকরিক নয়",
                m.ore ? "ধাতু: " + m.metal : "লাভজনক নয়", 2f);
            // The celebration fires only on the answer that completes the set: a correct answer
            // that leaves every slot at 1.
            int done = 0; foreach (var v in _orState) if (v == 1) done++;
            if (ok && done == _orState.Length)
            {
                ShowFlash("সব নমুনা চেনা হলো!", "আকরিক মানে লাভজনক খনিজ", 2.6f);
                Celebrate(OrStage);
            }
            OresUI();
        }

        /// <summary>
        /// OresUI repaints the whole panel from _orSel and _orState and is called after every state
        /// change.
        /// </summary>
        void OresUI()
        {
            var m = MineralContent.Minerals[_orSel];
            if (_orPick != null)
                for (int i = 0; i < _orPick.Count; i++)
                {
                    SetPillOn(_orPick[i], i == _orSel);
                    // The CRight tint is applied after SetPillOn, so solved samples stay coloured,
                    // but the selected pill keeps its on-state look instead.
                    if (_orState[i] == 1 && i != _orSel) _orPick[i].fill.color = CRight;
                }
            if (_orYesNo != null)
                for (int i = 0; i < 2; i++)
                {
                    SetPillOn(_orYesNo[i], false);
                    // Once a sample is solved, the wrong answer is disabled and the right one is
                    // tinted. Before that, both buttons are enabled and neutral.
                    SetPillDisabled(_orYesNo[i], _orState[_orSel] == 1 && (i == 0) != m.ore);
                    if (_orState[_orSel] == 1 && (i == 0) == m.ore) _orYesNo[i].fill.color = CRight;
                }
            int done = 0; foreach (var v in _orState) if (v == 1) done++;
            SetText(_orCount, "চেনা হয়েছে: <b>" + MineralContent.Bn(done) + " / " + MineralContent.Bn(_orState.Length) + "</b> নমুনা");

            SetLabel(_orTitle, m.name + " (" + Formula(m.f) + ")", CLabel);
            bool known = _orState[_orSel] == 1;
            // The label shows a question mark in the muted colour until the sample is solved.
            // After that it shows the metal for ores or a non-metal note.
            SetLabel(_orIngotL, known ? (m.ore ? m.metal : "ধাতু নয়") : "?", known ? Hex("ffe066") : CMuted);
            // The ingot is tinted for the selected mineral even while hidden, so it already has
            // the right colour when it scales in.
            if (_orIngotR) Tint(_orIngotR, Hex(m.metalHex), Hex(m.metalHex) * 0.08f);

            ShowTip(known
                ? (m.ore ? "আকরিক থেকে নিষ্কাশিত ধাতু: <b>" + m.metal + "</b>"
                    : "<b>" + m.name + "</b> থেকে লাভজনকভাবে ধাতু পাওয়া যায় না।")
                : "নমুনাটি আতস কাচের নিচে। এটি কি আকরিক?");
            UpdateBadge();
        }

        /// <summary>
        /// raw is used as the per-frame lerp step, and Time.time drives the bob, spin and lens
        /// sway.
        /// </summary>
        void UpdateOres(float dt, float raw)
        {
            float t = Time.time;
            for (int i = 0; i < _orRocks.Count; i++)
            {
                var tr = _orRocks[i];
                if (!tr) continue;
                var tgt = i == _orSel ? OrStage : _orHome[i];
                // With a factor of raw * 5, each frame closes that fraction of the gap to the
                // target. The selected rock targets the pedestal plus a small vertical wave, and
                // the others target their tray slot.
                tr.localPosition = Vector3.Lerp(tr.localPosition, tgt + (i == _orSel ? new Vector3(0, Wave(t, 1.5f, 0.05f), 0) : Vector3.zero), raw * 5f);
                float s = i == _orSel ? 1.6f : 1f;
                tr.localScale = Vector3.Lerp(tr.localScale, Vector3.one * s, raw * 5f);
                // The selected rock spins at 25 degrees per second of Time.time.
                if (i == _orSel) tr.localRotation = Quaternion.Euler(0, t * 25f, 0);
            }
            if (_orIngotT > 0 && _orIngotT < 1) _orIngotT = Mathf.Min(1, _orIngotT + raw * 1.5f);
            if (_orIngot)
            {
                // The ingot shows only for a solved ore. SmoothStep eases the timer so the growth
                // starts and ends gently.
                float k = _orState[_orSel] == 1 && MineralContent.Minerals[_orSel].ore
                    ? Mathf.SmoothStep(0, 1, _orIngotT) : 0f;
                // The ingot is deactivated at or below 0.01, and its scale is clamped to at least
                // 0.01 of the base size so it never collapses to zero.
                _orIngot.gameObject.SetActive(k > 0.01f);
                _orIngot.localScale = new Vector3(0.7f, 0.28f, 0.4f) * Mathf.Max(0.01f, k);
            }
            if (_orLens)
                _orLens.localPosition = OrStage + new Vector3(Wave(t, 0.7f, 0.08f), 0.25f + Wave(t, 0.9f, 0.05f), -0.5f);
        }

        /// <summary>
        /// The badge text combines the selected mineral's name with the count of solved samples out
        /// of the total.
        /// </summary>
        string OresBadge()
        {
            int done = 0; foreach (var v in _orState) if (v == 1) done++;
            var m = MineralContent.Minerals[_orSel];
            return m.name + " · " + MineralContent.Bn(done) + "/" + MineralContent.Bn(_orState.Length) + " চেনা";
        }

        void OresGuide()
        {
            // While the current sample is unsolved, the hint points at the decide card. The key
            // switches to a second variant once "o_decide" has been recorded.
            if (_orState[_orSel] != 1)
            { Hint(_gDone.Contains("o_decide") ? "o_decide2" : "o_decide", null, _orDecide); return; }
            int next = -1;
            // next is the first sample not yet solved, scanning from index 0, or -1 when all are
            // solved.
            for (int i = 0; i < _orState.Length; i++) if (_orState[i] != 1) { next = i; break; }
            if (next >= 0) { Hint("o_pick_next*", new[] { _orPick[next] }); return; }
            // With every sample solved, guidance passes to the quiz. "none" is used only when
            // AskGuide returns false.
            if (!AskGuide(_orAsk)) Hint("none");
        }

        #endregion

        #region Reactivity

        /// <summary>
        /// Every stored reactivity reference is dropped and the lists are emptied. Clearing matters
        /// because BuildReactivityStage appends to _rxBars, _rxH and _rxDrops without clearing
        /// them, so a rebuild would otherwise leave old entries ahead of the new ones.
        /// </summary>
        void ClearReactivityRefs()
        {
            _rxRoot = _rxHalo = null;
            _rxBars.Clear(); _rxH.Clear();
            for (int i = 0; i < 4; i++) _rxDemo[i] = null;
            _rxBubbles = null;
            _rxDrops.Clear();
            _rxSpark = _rxGlow = null;
            _rxBurner = _rxBurner2 = null;
            _rxTitle = null;
            _rxMetals = _rxMethods = null;
            _rxMethodCol = null;
            _rxMsg = _rxCount = null;
            _rxAsk = null;
        }
        void BuildReactivityStage()
        {
            _rxRoot = Node("Reactivity Model", _view, true).transform;
            var r = _rxRoot;
            BenchTop(r, new Vector3(0, -1.7f, 0), new Vector3(7.6f, 0.16f, 2.2f));

            // One bar per metal, height = activity rank, colour = extraction method
            int n = MineralContent.RMetals.Length;
            for (int i = 0; i < n; i++)
            {
                // Bar height falls linearly with index, from 2.8 for the first metal to 0.3 for
                // the last. With 10 metals, metal 3 gets Lerp(2.8, 0.3, 3/9), which is about 1.97.
                // Index order is therefore treated as most to least active.
                float s = Mathf.Lerp(2.8f, 0.3f, i / (float)(n - 1));
                float x = -3.3f + i * 0.33f;
                // Bar colour is looked up through the metal's method index, so every metal sharing
                // an extraction method shares a colour.
                var col = Hex(MineralContent.RMethodHex[MineralContent.RMethod[i]]);
                var b = Box(r, "Bar " + MineralContent.RMetals[i],
                    new Vector3(x, -1.6f + s * 0.5f, 0), new Vector3(0.27f, s, 0.4f), col, col * 0.2f);
                // _rxH keeps each bar's height so UpdateReactivity can place the halo on top of
                // the selected bar.
                _rxBars.Add(b.transform); _rxH.Add(s);
                Tag3D(r, MineralContent.RMetals[i], new Vector3(x, -1.6f + s + 0.2f, 0),
                    CInk, 1.8f, "Metal " + MineralContent.RMetals[i]);
            }
            Tag3D(r, "বেশি সক্রিয়", new Vector3(-3.1f, 1.65f, 0), Hex("ffc9c9"), 1.7f, "High");
            Tag3D(r, "কম সক্রিয়", new Vector3(0.3f, -0.85f, 0), Hex("d3f9d8"), 1.7f, "Low");

            // The halo is not tied to a bar. UpdateReactivity moves it onto the selected bar every
            // frame.
            _rxHalo = Glow(r, Hex("ffffff", 0.7f), 0.9f, "Pick Halo", false);

            // The demo zone off to the right, shared by all four methods
            var demoPos = new Vector3(2.3f, -1.6f, 0);

            // 1. Electrolysis — cell with two electrodes, gas at the electrodes
            var elec = Node("Demo Electrolysis", r); elec.transform.localPosition = demoPos;
            Beaker(elec.transform, "Cell", Vector3.zero, 0.75f, 1.3f, 0.75f);
            Box(elec.transform, "Cathode", new Vector3(-0.3f, 0.95f, 0), new Vector3(0.1f, 1.3f, 0.1f), Hex("495057"));
            Box(elec.transform, "Anode", new Vector3(0.3f, 0.95f, 0), new Vector3(0.1f, 1.3f, 0.1f), Hex("212529"));
            Box(elec.transform, "Battery", new Vector3(0, 1.85f, 0), new Vector3(0.6f, 0.3f, 0.3f), Hex("ffd43b"));
            _rxBubbles = Bubbles(elec.transform, "Gas", 14, 0.04f, Hex("e7f5ff", 0.8f));
            // _rxDemo indices must match the method indices used by MineralContent.RMethod: 0
            // electrolysis, 1 carbon, 2 self-reduction, 3 native.
            _rxDemo[0] = elec.transform;

            // 2. Carbon reduction — oxide and carbon in a crucible over a burner
            var carb = Node("Demo Carbon", r); carb.transform.localPosition = demoPos;
            // The burner is stored so UpdateReactivity can turn its flame on only while the carbon
            // demo is shown.
            _rxBurner = Burner(carb.transform, "Burner", Vector3.zero);
            Part3D(carb.transform, "Crucible", PanMesh, SolidMat, new Vector3(0, 1.25f, 0),
                new Vector3(1.1f, 1.4f, 1.1f), Hex("f1e3d3"));
            Orb(carb.transform, "Oxide", new Vector3(-0.1f, 1.35f, 0), 0.15f, Hex("f8f9fa"));
            Orb(carb.transform, "Carbon", new Vector3(0.12f, 1.36f, 0.05f), 0.13f, Hex("212529"));
            // The glow is stored so UpdateReactivity can pulse it during the carbon demo and
            // shrink it to 0.01 otherwise.
            _rxGlow = Glow(carb.transform, Hex("ff922b", 0.8f), 1.2f, "Hot Glow", false);
            _rxGlow.transform.localPosition = new Vector3(0, 1.4f, 0);
            _rxDemo[1] = carb.transform;

            // 3. Self-reduction — heated test tube, mercury droplets collect
            var auto = Node("Demo Auto", r); auto.transform.localPosition = demoPos;
            _rxBurner2 = Burner(auto.transform, "Burner", new Vector3(-0.1f, 0, 0));
            // The tube is tilted 20 degrees about Z. The mercury drops are laid out separately
            // along a fixed line in UpdateReactivity.
            TestTube(auto.transform, "Tube", new Vector3(0, 1.0f, 0), 0.16f, 1.2f, Hex("c92a2a", 1f), 0.18f)
                .root.localRotation = Quaternion.Euler(0, 0, 20);
            for (int i = 0; i < 6; i++)
            {
                // The drops are created at the origin with no size. UpdateReactivity sets their
                // position and scale every frame.
                var d = Orb(auto.transform, "Mercury " + (i + 1), Vector3.zero, 0.05f, Hex("dee2e6"), Hex("ffffff") * 0.2f);
                _rxDrops.Add(d.transform);
            }
            _rxDemo[2] = auto.transform;

            // 4. Native metals — just a lump, and a sparkle because nothing is happening
            var nat = Node("Demo Native", r); nat.transform.localPosition = demoPos;
            Rock(nat.transform, "Host Rock", new Vector3(0, 0.35f, 0), 0.9f, Hex("868e96"));
            Rock(nat.transform, "Gold Nugget", new Vector3(0.1f, 0.75f, -0.25f), 0.35f, Hex("fcc419"), 1);
            // The sparkle is the only moving part of the native demo. Its scale pulses in
            // UpdateReactivity.
            _rxSpark = Glow(nat.transform, Hex("ffe066", 0.9f), 0.8f, "Sparkle", false);
            _rxSpark.transform.localPosition = new Vector3(0.1f, 0.85f, -0.4f);
            _rxDemo[3] = nat.transform;

            _rxTitle = Label(r, "", CLabel, 3.4f, "Name Label", false);
            _rxTitle.transform.localPosition = new Vector3(0, 2.3f, 0);
            _result3D = ResultLabel(r, 1.95f, 9f);
        }

        void BuildReactivityControls(Transform content)
        {
            var p = VBox(content, 10f, "Reactivity Panel");
            Section(p, "ধাতু বেছে নিন");
            // Picking a metal clears the demo timer and shows that metal's demo only if it is
            // already matched. Otherwise _rxShow is -1 and all demos are hidden.
            _rxMetals = PillFlow(p, "Metal Buttons", MineralContent.RMetals.Length, 1, 15f, i =>
            {
                Done("r_metal");
                _rxSel = i;
                _rxShow = _rxDone[i] ? MineralContent.RMethod[i] : -1;
                _rxT = 0;
                Note(_rxMsg, "");
                ReactivityUI();
            });
            for (int i = 0; i < MineralContent.RMetals.Length; i++) SetPillText(_rxMetals[i], MineralContent.RMetals[i]);

            var decide = Card(p, "Method Card", CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 8);
            InfoText(decide, "<b>কোন পদ্ধতিতে নিষ্কাশন করবেন?</b>", 16, CInk, "Question");
            _rxMethodCol = VBox(decide, 6f, "Method Buttons");
            _rxMethods = new List<Pill>();
            // Four method pills are built, and their index is the method number passed to
            // ReactivityPick and compared with MineralContent.RMethod.
            for  (int i = 0; i < 4; i++)
            {
                int k = i;
                var pl = MakePill(_rxMethodCol, MineralContent.RMethodName[i], 1, () => ReactivityPick(k));
                WidePill(pl);
                _rxMethods.Add(pl);
            }
            NoteCard(p, out _rxMsg);
            var pg = Card(p, "Progress", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 4);
            _rxCount = InfoText(pg, "", 16, CInk, "Count");
            _rxAsk = MakeAsk(p, "Reactivity Ask", MineralContent.RQuiz);
            Pause(p);
            _ctrlRoots[Part] = p.gameObject;
        }

        void BuildReactivityInfo(Transform content)
        {
            var p = VBox(content, 12f, "Reactivity Info");
            InfoHeader(p, "ধাতুর সক্রিয়তা সিরিজ", MineralContent.PartTags[2],
                "সক্রিয়তা ঠিক করে নিষ্কাশনের পদ্ধতি");
            var intro = InfoBlock(p, "Intro");
            InfoText(intro,
                "সক্রিয় ধাতু প্রকৃতিতে অক্সাইড, সালফাইড, কার্বনেট ইত্যাদি যৌগ হিসেবে থাকে। সক্রিয়তা সিরিজে ধাতুটি যত উপরে, তার যৌগ ভাঙা তত কঠিন। তাই সিরিজের অবস্থান দেখেই ঠিক করা হয় কোন ধাতুকে <b>তড়িৎ বিশ্লেষণে</b>, কোনটিকে <b>কার্বন বিজারণে</b> আর কোনটিকে <b>স্ববিজারণে</b> নিষ্কাশন করা হবে।",
                18f, CInk, "Body");
            Table(p, "Series Table", "টেবিল ১০.০১: সক্রিয়তা সিরিজ", MineralContent.RHead, MineralContent.RRows, 1.1f);
            PointCards(p, MineralContent.RPoints);
            ExampleCards(p, MineralContent.RExamples);

            _panes[Part] = p.gameObject;
        }

        void ResetReactivity()
        {
            AskReset(_rxAsk);
            for (int i = 0; i < _rxDone.Length; i++) _rxDone[i] = false;
            // The reset selects metal index 4 rather than 0, with no demo shown and all metals
            // unmatched.
            _rxSel = 4;
            _rxShow = -1;
            _rxT = 0;
            Note(_rxMsg, "");
            ReactivityUI();
        }

        void ReactivityPick(int m)
        {
            Done("r_method");
            // right is the correct method index for the selected metal, as given by
            // MineralContent.RMethod.
            int right = MineralContent.RMethod[_rxSel];
            if (m == right)
            {
                // Only the first correct match marks the metal done and can trigger the all-done
                // celebration, so repeating a correct answer never celebrates twice.
                if (!_rxDone[_rxSel])
                {
                    _rxDone[_rxSel] = true;
                    bool all = true;
                    // all stays true only if every entry in _rxDone is true, because &= turns it
                    // false at the first unmatched metal.
                    foreach (var v in _rxDone) all &= v;
                    if (all)
                    {
                        ShowFlash("পুরো সিরিজ মেলানো হলো!", "উপরে তড়িৎ বিশ্লেষণ, নিচে মুক্ত ধাতু", 2.6f);
                        Celebrate(new Vector3(-1.2f, 0.5f, 0));
                    }
                }
                _rxShow = right;       // running it again restarts the demo
                // Zeroing _rxT restarts the time-driven parts of the demo, such as the mercury
                // drops.
                _rxT = 0;
                Note(_rxMsg, "<b>ঠিক!</b> " + MineralContent.RMetals[_rxSel] + ": " +
                    MineralContent.RMethodName[right] + "। " + MineralContent.RMethodWhy[right] +
                    "<br>" + MineralContent.RMethodEq[right], 1);
            }
            else Note(_rxMsg, "<b>মেলেনি।</b> সিরিজে " + MineralContent.RMetals[_rxSel] +
                "-এর অবস্থান দেখুন: রঙটাই বলে দিচ্ছে কোন দলে।", 2);
            ReactivityUI();
        }

        void ReactivityUI()
        {
            if (_rxMetals != null)
                for (int i = 0; i < _rxMetals.Count; i++)
                {
                    SetPillOn(_rxMetals[i], i == _rxSel);
                    // As in the ore panel, matched metals other than the selected one are tinted
                    // CRight after SetPillOn.
                    if (_rxDone[i] && i != _rxSel) _rxMetals[i].fill.color = CRight;
                }
            if (_rxMethods != null)
                for (int i = 0; i < 4; i++)
                {
                    SetPillOn(_rxMethods[i], false);
                    // Only the correct method of an already matched metal is tinted. Wrong picks
                    // leave no mark on the method pills.
                    if (_rxDone[_rxSel] && i == MineralContent.RMethod[_rxSel])
                        _rxMethods[i].fill.color = CRight;
                }
            int done = 0; foreach (var v in _rxDone) if (v) done++;
            SetText(_rxCount, "মেলানো হয়েছে: <b>" + MineralContent.Bn(done) + " / " +
                MineralContent.Bn(_rxDone.Length) + "</b> ধাতু");
            SetLabel(_rxTitle, MineralContent.RMetals[_rxSel] + " · " +
                (_rxDone[_rxSel] ? MineralContent.RMethodName[MineralContent.RMethod[_rxSel]] : "কোন পদ্ধতি?"), CLabel);
            for (int i = 0; i < 4; i++)
                if (_rxDemo[i]) _rxDemo[i].gameObject.SetActive(i == _rxShow);

            // The tip shows the equation for the method being demonstrated. With no demo, it shows
            // the colour key for the bars.
            ShowTip(_rxShow >= 0 ? MineralContent.RMethodEq[_rxShow]
                : "স্তম্ভ যত উঁচু, ধাতু তত সক্রিয়। লাল: তড়িৎ বিশ্লেষণ, কমলা: কার্বন বিজারণ, হলুদ: স্ববিজারণ, সবুজ: মুক্ত।");
            UpdateBadge();
        }

        void UpdateReactivity(float dt, float raw)
        {
            float t = Time.time;
            // _rxT counts scaled time since the last restart and paces the mercury drops.
            _rxT += dt;

            for (int i = 0; i < _rxBars.Count; i++)
            {
                var tr = _rxBars[i];
                if (!tr) continue;
                // The selected bar slides toward z = -0.35, toward the viewer, while the others
                // return to z = 0 at a rate of raw * 6 per frame.
                float pull = i == _rxSel ? -0.35f : 0;
                var lp = tr.localPosition;
                tr.localPosition = new Vector3(lp.x, lp.y, Mathf.Lerp(lp.z, pull, raw * 6f));
            }
            // The halo follows the selected bar only while that index exists in _rxBars, so an
            // out-of-range selection leaves it where it last was.
            if (_rxHalo && _rxSel < _rxBars.Count && _rxBars[_rxSel])
            {
                var bp = _rxBars[_rxSel].localPosition;
                // The halo sits 0.2 above the bar top (base -1.6 plus the stored height) and 0.1
                // in front of the bar. Its scale pulses between 0.7 and 0.9.
                _rxHalo.localPosition = new Vector3(bp.x, -1.6f + _rxH[_rxSel] + 0.2f, bp.z - 0.1f);
                _rxHalo.localScale = Vector3.one * (0.8f + 0.1f * Mathf.Sin(t * 4f));
            }

            // Bubbles run only for electrolysis. The burners burn at full strength for carbon
            // reduction and at 0.8 for self-reduction, and are off otherwise.
            StepBubbles(_rxBubbles, _rxShow == 0, new Vector3(0.3f, 0.35f, 0), 0.05f, 0.9f, dt, 1f);
            SetBurner(_rxBurner, _rxShow == 1 ? 1f : 0);
            SetBurner(_rxBurner2, _rxShow == 2 ? 0.8f : 0);
            if (_rxGlow) _rxGlow.localScale = Vector3.one * (_rxShow == 1 ? 1f + 0.3f * Mathf.Sin(t * 7f) : 0.01f);

            // Mercury droplets appear one after another
            for (int i = 0; i < _rxDrops.Count; i++)
            {
                var dr = _rxDrops[i];
                if (!dr) continue;
                // Each drop lags the previous one by 0.12 of the 3-second ramp. Drop 0 starts at
                // once, and drop 5 appears after 1.8 s and reaches full size (0.1) at _rxT = 4.8
                // s.
                float k = Mathf.Clamp01(_rxT / 3f - i * 0.12f);
                // A drop is visible only during the self-reduction demo and only once its ramp
                // value is above 0.
                dr.gameObject.SetActive(_rxShow == 2 && k > 0);
                dr.localPosition = new Vector3(0.25f + i * 0.06f, 1.55f - i * 0.03f, -0.05f);
                dr.localScale = Vector3.one * 0.1f * k;
            }
            // The sparkle scale runs from 0.5 to 0.9. It is updated even when the native demo is
            // hidden.
            if (_rxSpark) _rxSpark.localScale = Vector3.one * (0.5f + 0.4f * Mathf.Abs(Mathf.Sin(t * 3f)));
        }

        string ReactivityBadge()
        {
            // The badge text combines the selected metal's name with the count of matched metals
            // out of the total.
            int done = 0; foreach (var v in _rxDone) if (v) done++;
            return MineralContent.RMetals[_rxSel] + " · " + MineralContent.Bn(done) + "/" +
                MineralContent.Bn(_rxDone.Length) + " মেলানো";
        }

        void ReactivityGuide()
        {
            // While the selected metal is unmatched, the hint points at the method buttons, using
            // a second key once "r_method" has been recorded.
            if (!_rxDone[_rxSel])
            { Hint(_gDone.Contains("r_method") ? "r_method2" : "r_method", null, _rxMethodCol); return; }
            int next = -1;
            for (int i = 0; i < _rxDone.Length; i++) if (!_rxDone[i]) { next = i; break; }
            // The hint to move to the next unmatched metal stops once "r_more" has been recorded,
            // and guidance then falls through to the quiz.
            if (next >= 0 && !_gDone.Contains("r_more")) { Hint("r_next*", new[] { _rxMetals[next] }); return; }
            if (!AskGuide(_rxAsk)) Hint("none");
        }

        #endregion

        // Percent conversion for the current catalyst and temperature settings
        float SfConversion
        {
            get
            {
                // Without the catalyst, the conversion is a flat 10% whatever the temperature.
                if (!_sfCatOn) return 10f;
                // Below 450 degrees, conversion drops 0.45 points per degree from 98, with a floor
                // of 20. For example, 400 gives 98 - 22.5 = 75.5, and the floor is reached near
                // 277.
                if (_sfTemp < 450f) return Mathf.Max(20f, 98f - (450f - _sfTemp) * 0.45f);
                // Between 450 and 550 inclusive, the conversion stays at its peak of 98.
                if (_sfTemp <= 550f) return 98f;
                // Above 550, conversion drops 0.3 points per degree, with a floor of 40. For
                // example, 600 gives 98 - 15 = 83.
                return Mathf.Max(40f, 98f - (_sfTemp - 550f) * 0.3f);
            }
        }
    }
}
