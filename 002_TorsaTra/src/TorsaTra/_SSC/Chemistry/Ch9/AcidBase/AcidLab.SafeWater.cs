/*
 * Runs a safe-water lab with four glasses, a pH/TDS meter, an arsenic strip kit, a microscope view
 * with drifting bacteria, and four treatments. BuildSwStage builds the scene once, and ResetSw
 * refills every glass from the SwPh0/SwTds0/SwAs0/SwCol0/SwTurb0 starting arrays. Each test or
 * treatment is a timed act: SwStart stores the act in _swAct and the chosen glass in _swActK, and
 * UpdateSw advances _swT each frame. At its landing moment UpdateSw calls SwFinish, which records
 * the result and lets SwVerdict score the glass once all three tests are done. While an act runs,
 * _swAct is non-zero, which blocks new picks and starts until the animation clears it.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab
    {
        #region Model

        /// <summary>
        /// Parents every object under _swRoot, placed at SwOff, and fills the per-glass arrays that
        /// ResetSw, SwPaint and UpdateSw index. UpdateSw does nothing until _swRoot exists. Realize
        /// runs last, after every child has been added.
        /// </summary>
        private void BuildSwStage()
        {
            _swRoot = Node("Safe Water Model", _view, false).transform;
            _swRoot.localPosition = SwOff;
            var ls = _swRoot;
            LabBench(ls, 10f, 4.4f, Vector3.zero);

            var sedMat = Lit("alum_floc", Hex("cbbf9f"), 0.1f);
            // Builds four glasses side by side at SwX(i), so array index i, column SwX(i) and row
            // i of the results table all refer to the same glass.
            for (int i = 0; i < 4; i++)
            {
                Vector3 o = new Vector3(SwX(i), 0, -0.3f);
                _swBk[i] = MakeBeaker(ls, "Glass " + SwShort[i], SwBkS,
                                      SwBkLevel, Color.white);
                _swBk[i].g.localPosition = o;
                ShadowBlob(ls, o + new Vector3(0, 0.005f, 0),
                           1.05f, 1.05f);
                // Each glass gets its own fizz emitter parented to the beaker, which the boil
                // treatment drives through its rate.
                _swFizz[i] = MakeFizz(_swBk[i].g, 20, 0.12f);
                _swFizz[i].origin = new Vector3(0, 0.15f, 0);
                _swFizz[i].radius = 1.3f; _swFizz[i].top = 2f;
                // The floc disc sits near the bottom of each beaker, and SwPaint switches it on or
                // off from that glass's turbidity.
                _swSed[i] = Solid(_swBk[i].g, "Sediment", CylMesh, sedMat,
                                  new Vector3(0, 0.12f, 0),
                                  new Vector3(3.1f, 0.08f, 3.1f),
                                  Quaternion.identity, false);
                // These invisible transforms are the click targets for Pick in SwClick, so a
                // returned index is directly a glass index.
                _swHot[i] = Node("Hot " + i, ls, false).transform;
                _swHot[i].localPosition = o + new Vector3(0, 0.6f, 0);
                Tag3D(ls, SwShort[i], Hex("e9ecef"), 2.2f,
                       o + new Vector3(0, 1.55f, 0)).fontStyle =
                    FontStyles.Bold;
            }
            // The glowing ring marks the picked glass, and SwChoose moves it over SwX(k).
            _swSel = Torus(ls, "Selected", 0.78f, 0.028f,
                Lit("sw_select_glow", Hex("ffd43b"), 0.3f, 0f,
                    Hex("ffd43b") * 0.9f), Vector3.zero).transform;

            // ── meter (pH and TDS on one pen) ──
            _swLcd = Meter3D(ls, "pH TDS Meter", new Vector3(1.55f, 0, -0.55f),
                             "pH · TDS মিটার", out _swProbe);
            // The unit line is looked up by the child name "Unit" beside the LCD, and both lookups
            // are null-guarded, so a meter without that child leaves _swUnit null.
            var unit = _swLcd ? _swLcd.transform.parent.Find("Unit") : null;
            _swUnit = unit ? unit.GetComponent<TextMeshPro>() : null;
            // The probe rests here between readings; the meter animation returns to it, and
            // ResetSw puts it back.
            _swProbeHome = new Vector3(0.85f, 1.90f, -0.2f);
            _swProbe.localPosition = _swProbeHome;
            Cable(ls, Lit("probe_cable", Hex("212529"), 0.4f), 0.022f,
                  new Vector3(1.55f, 0.6f, -0.1f), new Vector3(1.3f, 1.5f, 0.2f),
                  new Vector3(1f, 3.2f, 0.1f),
                  _swProbeHome + new Vector3(0, 1.6f, 0));

            // ── LDPE kit ──
            Vector3 kitAt = new Vector3(3f, 0, -0.55f);
            Box(ls, "Kit Box", Lit("kit_box", Hex("1971c2"), 0.35f),
                kitAt + new Vector3(0, 0.2f, 0.35f), new Vector3(1.2f, 0.4f, 0.7f));
            Box(ls, "Chart Card", PaperWhite,
                kitAt + new Vector3(0, 0.03f, -0.35f),
                new Vector3(1.3f, 0.02f, 0.5f));
            // The chart tiles use the same SwAsColor gradient as the strip pad at 0, 0.05, 0.1 and
            // 0.3 mg/L, so a dipped pad can be matched against a printed tile.
            float[] chartAs = { 0f, 0.05f, 0.1f, 0.3f };
            for (int m = 0; m < 4; m++)
                Box(ls, "Chart Tile", Lit("as_chart_" + m, SwAsColor(chartAs[m]), 0.15f),
                    kitAt + new Vector3(-0.45f + m * 0.3f, 0.05f, -0.38f),
                    new Vector3(0.22f, 0.02f, 0.22f));
            Tag3D(ls, "আর্সেনিক কিট", Hex("ced4da"), 2.1f,
                   kitAt + new Vector3(0, 0.7f, 0.35f));
            // Only the strip node moves during the kit act, and its pad (_swStripTip) is the part
            // that gets tinted.
            _swStrip = Node("Arsenic Strip", ls, false).transform;
            // paper card with a white pad at its tip
            Box(_swStrip, "Strip", PaperWhite, new Vector3(0, 0.3f, 0),
                new Vector3(0.12f, 0.6f, 0.015f));
            _swStripTip = Box(_swStrip, "Pad", Lit("as_pad", Color.white, 0.12f),
                new Vector3(0, 0.06f, -0.01f), new Vector3(0.12f, 0.12f, 0.012f));
            // The strip's resting spot above the kit box; ResetSw returns it here, because the kit
            // animation ends elsewhere.
            _swStripHome = kitAt + new Vector3(0, 0.45f, 0.35f);
            _swStrip.localPosition = _swStripHome;

            // ── microscope ──
            var scope = Node("Microscope", ls, false).transform;
            scope.localPosition = new Vector3(4.2f, 0, 0.7f);
            var blackM = Lit("scope_black", Hex("25282c"), 0.45f, 0.2f);
            var metalM = Lit("scope_white", Hex("e9ecef"), 0.5f);
            Box(scope, "Base", metalM, new Vector3(0, 0.08f, 0),
                new Vector3(0.9f, 0.16f, 1.1f));
            Box(scope, "Arm", metalM, new Vector3(0, 0.9f, 0.35f),
                new Vector3(0.22f, 1.5f, 0.28f));
            Box(scope, "Stage", blackM, new Vector3(0, 0.75f, -0.05f),
                new Vector3(0.75f, 0.06f, 0.65f));
            Box(scope, "Slide", Glass("slide_glass", Hex("ffffff", 0.4f), 0.9f),
                new Vector3(0, 0.79f, -0.05f), new Vector3(0.5f, 0.015f, 0.2f));
            // objective, tube and eyepiece
            Cyl(scope, "Objective", Chrome, new Vector3(0, 1.05f, -0.05f),
                new Vector3(0.1f, 0.3f, 0.1f), Quaternion.identity);
            Cyl(scope, "Tube", blackM, new Vector3(0, 1.5f, 0.05f),
                new Vector3(0.2f, 0.7f, 0.2f), Quaternion.Euler(-20f, 0, 0));
            Cyl(scope, "Eyepiece", blackM, new Vector3(0, 1.90f, 0.2f),
                new Vector3(0.14f, 0.25f, 0.14f), Quaternion.Euler(-20f, 0, 0));
            Cyl(scope, "Focus Knob", blackM, new Vector3(0.15f, 0.9f, 0.35f),
                new Vector3(0.22f, 0.06f, 0.22f),
                Quaternion.Euler(0, 0, 90f));
            // the field of view, up by the meters
            _swZoom = Node("Microscope View", ls, false).transform;
            _swZoom.localPosition = new Vector3(3.55f, 3f, -0.6f);
            Solid(_swZoom, "Field", CylMesh,
                Unlit("scope_field", Hex("e8f0d8", 0.96f), false, null, true),
                Vector3.zero, new Vector3(1.90f, 0.02f, 1.90f),
                Quaternion.Euler(90, 0, 0), false);
            Torus(_swZoom, "Field Rim", 0.97f, 0.06f, blackM, Vector3.zero,
                  Quaternion.Euler(90, 0, 0));
            _swBugRoot = Node("Bacteria", _swZoom, false).transform;
            var bugMat = Lit("bacteria", Hex("7048e8"), 0.3f, 0f,
                             Hex("7048e8") * 0.2f);
            // A fixed pool of sixteen bacteria, with _swBugV holding a matching velocity for each
            // one; SwSeedBugs shows only the first n for the current glass.
            for (int b = 0; b < 16; b++)
            {
                var bug = this.Ball(_swBugRoot, "Bacterium", 0.05f, () => bugMat,
                                    false);
                bug.transform.localScale = new Vector3(0.22f, 0.07f, 0.07f);
                _swBugs.Add(bug.transform); _swBugV.Add(Vector3.zero);
            }
            // Left blank here, because SwSeedBugs writes the germs-seen or none-seen caption each
            // time the view opens.
            _swZoomTag = Flat(Tag3D(_swZoom, "", Hex("212529"), 2.2f,
                               new Vector3(0, -0.72f, -0.05f)));
            NoOutline(_swZoomTag);
            _swZoom.gameObject.SetActive(false);

            // ── back wall: alum, chlorine, and a treatment device ──
            Box(ls, "Back Shelf", Wood, new Vector3(-1.8f, 0.08f, 1.5f),
                new Vector3(5.60f, 0.16f, 0.8f));
            ReagentBottle(ls, "Alum Jar", "ফিটকিরি", Hex("f1f3f5", 0.5f),
                new Vector3(-4f, 0.16f, 1.55f), 0.8f);
            DropperBottle(ls, "Chlorine", "ক্লোরিন", Hex("d8f5a2", 0.4f),
                new Vector3(-3f, 0.16f, 1.5f));
            // the arsenic filter: two clay pots, water down through iron
            var filt = Node("Arsenic Filter", ls, false).transform;
            filt.localPosition = new Vector3(-1.6f, 0.16f, 1.5f);
            Cyl(filt, "Upper Pot", Lit("clay_pot", Hex("a0522d"), 0.2f),
                new Vector3(0, 0.95f, 0),
                new Vector3(0.7f, 0.6f, 0.7f), Quaternion.identity);
            Cyl(filt, "Lower Pot", Lit("clay_pot", Hex("a0522d"), 0.2f),
                new Vector3(0, 0.3f, 0),
                new Vector3(0.75f, 0.6f, 0.75f), Quaternion.identity);
            Tag3D(ls, "আর্সেনিক ফিল্টার", Hex("ced4da"), 2f,
                   new Vector3(-1.6f, 2.35f, 1.45f));

            Realize(ls);
        }

        /// <summary>
        /// Shows pH with one decimal on the main display and TDS rounded to a whole number on the
        /// unit line. The meter animation calls it repeatedly with in-between values while the
        /// reading settles.
        /// </summary>
        private void SwShowMeter(float ph, float tds)
        {
            SetLabel(_swLcd, AcidContent.B1(ph), Hex("1b2a12"));
            SetLabel(_swUnit, "pH · TDS " + AcidContent.Bn(Mathf.RoundToInt(tds)) + " mg/L",
                     Hex("343a40"));
        }

        /// <summary>The strip: near-clear to dark brown (mg/L of As).</summary>
        private static Color SwAsColor(float a)
        {
            // The strip colour runs in four bands: below 0.01 it is near-white, up to 0.05 it
            // fades to pale yellow, up to 0.1 to yellow, then to brown. For example, a = 0.075
            // gives a halfway blend of pale yellow and yellow, a = 0.2 gives halfway
            // yellow-to-brown, and anything at or above 0.3 clamps to full brown.
            if (a < 0.01f) return Hex("fbfbf4");
            if (a < 0.05f)
                return Color.Lerp(Hex("fbfbf4"), Hex("fff3bf"), a / 0.05f);
            if (a < 0.1f)
                return Color.Lerp(Hex("fff3bf"), Hex("ffd43b"),
                                  (a - 0.05f) / 0.05f);
            return Color.Lerp(Hex("ffd43b"), Hex("c2701a"),
                              Mathf.Clamp01((a - 0.1f) / 0.2f));
        }
        /// <summary>
        /// Values below 0.01 show as a less-than label instead of a number, which also covers the
        /// filter's 0.008 cap.
        /// </summary>
        private static string SwAsText(float a) =>
            a < 0.01f ? "< ০.০১" : AcidContent.B2(a);

        /// <summary>
        /// Tints the liquid from a clear base toward muddy brown by the glass's current turbidity;
        /// glass 2 has its own slightly different base. The null check lets ResetSw call it safely
        /// before the stage is built.
        /// </summary>
        private void SwPaint(int i)
        {
            if (_swBk[i] == null) return;
            var c = i == 2 ? Hex("eef6f4", 0.24f) : Hex("eef6ff", 0.22f);
            TintColor(_swBk[i].liquid,
                      Color.Lerp(c, Hex("9c8452", 0.82f), _swTurb[i]));
            // settled floc shows once a muddy glass has cleared
            if (_swSed[i])
                _swSed[i].gameObject.SetActive(
                    _swTurb[i] < 0.5f && SwTurb0[i] > 0f);
        }
        #endregion

        #region Clicking

        private void SwClick(Vector2 pos)
        {
            // Pick returns a negative index when no hot spot was hit, and such clicks are ignored.
            int k = Pick(pos, _swHot);
            if (k >= 0) SwChoose(k);
        }

        private void SwChoose(int k)
        {
            // Picking is locked while an act plays, so the ring, the guide and the status line
            // never jump to another glass mid-animation.
            if (_swAct != 0) return;
            _swPick = k;
            MarkChoice(_swPills, k);
            if (_swSel) _swSel.localPosition = new Vector3(SwX(k), 1.24f, -0.3f);
            SwUI();
        }

        /// <summary>A fresh glass of the picked kind, nothing tested yet.</summary>
        private void SwFill(int i)
        {
            // Copies the starting values for this glass, clears the boiled flag and every test
            // result, repaints the liquid and empties its fizz.
            _swPh[i]    = SwPh0[i];  _swTds[i]  = SwTds0[i];
            _swAs[i]    = SwAs0[i];  _swCol[i]  = SwCol0[i];
            _swTurb[i]  = SwTurb0[i]; _swBoiled[i] = false;
            SwClearTests(i);
            SwPaint(i);
            ClearFizz(_swFizz[i]);
        }

        /// <summary>
        /// Resets the three test flags and writes dashes into columns 1 to 4 of the glass's row
        /// (meter, arsenic, microscope, verdict). The row-count check skips the table when its rows
        /// do not exist yet.
        /// </summary>
        private void SwClearTests(int i)
        {
            _swDidM[i] = _swDidA[i] = _swDidB[i] = false;
            if (i < _swRows.Count)
                for (int b = 1; b < 5; b++) SetText(_swRows[i][b], "–");
        }
        #endregion

        #region Acts

        private void ResetSw()
        {
            // _swAct must be zeroed before SwChoose(0) below, which returns early while any act is
            // non-zero.
            _swAct = 0;
            // These flags record what the player has found out across glasses, and they start
            // false for each fresh round.
            _swAsSeen = _swPondClean = _swBoilAs = false;
            for (int i = 0; i < 4; i++) SwFill(i);
            if (_swProbe)    _swProbe.localPosition    = _swProbeHome;
            if (_swStrip)    _swStrip.localPosition    = _swStripHome;
            // The pad keeps its tint after a kit test, so a reset has to whiten it explicitly.
            TintColor(_swStripTip, Color.white);
            if (_swZoom)     _swZoom.gameObject.SetActive(false);
            SetLabel(_swLcd, "--", Hex("1b2a12"));
            SetLabel(_swUnit, "pH · TDS মিটার", Hex("343a40"));
            _swTreat = 0;   MarkChoice(_swTreatPills, 0);
            HideResult();
            SwChoose(0);
            SetExtents(5.2f, 3.2f);
            SetTitle(AcidContent.PartLabels[5], Color.white);
            Note(_swMsg, "চারটি গ্লাসের পানিই দেখতে প্রায় স্বচ্ছ। একটি বেছে " +
                 "তিনটি পরীক্ষা করুন: pH/TDS, আর্সেনিক, জীবাণু।", 0);
            QRestart(_swQ);
            SwUI();
        }

        /// <summary>
        /// Only one act can run at a time. _swT restarts at zero because every act's timeline in
        /// UpdateSw is measured from it.
        /// </summary>
        private void SwStart(int act)
        {
            if (_swAct != 0) return;
            _swAct = act; _swActK = _swPick; _swT = 0f;
            HideResult();
            if (act == 3)
            {
                // The microscope view opens and is seeded at the start of act 3, so the bacteria
                // drift for the whole second before SwFinish.
                _swZoom.gameObject.SetActive(true);
                SwSeedBugs(_swCol[_swActK]);
            }
            SwUI();
        }

        private void SwSeedBugs(int col)
        {
            // more colonies, more bugs drawn
            int n = col <= 0 ? 0 : Mathf.Clamp(4 + col / 10, 4, _swBugs.Count);
            for (int i = 0; i < _swBugs.Count; i++)
            {
                bool on = i < n;
                _swBugs[i].gameObject.SetActive(on);
                if (!on) continue;
                // Taking the square root of a uniform random number for the radius spreads bugs
                // evenly over the disc instead of bunching them at its centre.
                float a = Rnd(0f, Mathf.PI * 2f), r = Mathf.Sqrt(UnityEngine.Random.value) * 0.75f;
                _swBugs[i].localPosition = new Vector3(Mathf.Cos(a) * r,
                    Mathf.Sin(a) * r, -0.03f);
                _swBugs[i].localRotation = Quaternion.Euler(0, 0, Rnd(0f, 360f));
                _swBugV[i] = new Vector3(Rnd(-0.25f, 0.25f), Rnd(-0.25f, 0.25f), 0);
            }
            SetLabel(_swZoomTag, n > 0 ? "জীবাণু দেখা যাচ্ছে" : "কোনো জীবাণু নেই",
                     n > 0 ? Hex("c92a2a") : Hex("2b8a3e"));
        }

        /// <summary>Score a glass once all three tests are done.</summary>
        private void SwVerdict(int i)
        {
            // Scoring waits until the meter, kit and microscope have all been run on this glass
            // since its last fill or treatment.
            if (!_swDidM[i] || !_swDidA[i] || !_swDidB[i]) return;
            var why = new List<string>();
            // Each limit broken adds its own reason: pH outside 6.5 to 8.5, TDS of at least 1000,
            // arsenic of at least 0.05, any colonies at all, or turbidity above 0.3.
            if (_swPh[i] < 6.5f || _swPh[i] > 8.5f) why.Add("pH");
            if (_swTds[i] >= 1000f)                 why.Add("বেশি লবণ (TDS)");
            if (_swAs[i] >= 0.05f)                  why.Add("আর্সেনিক");
            if (_swCol[i] > 0)                      why.Add("জীবাণু");
            if (_swTurb[i] > 0.3f)                  why.Add("ঘোলা");
            bool safe = why.Count == 0;
            SetText(_swRows[i][4],
                    safe ? "<color=#8CE99A>নিরাপদ</color>" :
                           "<color=#FF8787>অনিরাপদ</color>");
            ShowResult(safe
                ? "<b>" + SwNames[i] + " পানযোগ্য।</b> pH, TDS, আর্সেনিক আর " +
                  "জীবাণু সবই মানমাত্রার মধ্যে।"
                : "<b>" + SwNames[i] + " পানযোগ্য নয়।</b> সমস্যা: " +
                  string.Join(", ", why) + "। দেখতে স্বচ্ছ হলেও নিরাপদ নয়।", safe ? 1 : 2);
            // _swPondClean is set only when glass 1 is judged safe.
            if (i == 1 && safe) _swPondClean = true;
            // Celebration happens only if the glass started with something to fix. The sum mixes
            // starting turbidity, colonies and arsenic against 0.1, so a glass whose only problem
            // was 0.02 mg/L arsenic passes quietly.
            if (safe && SwTurb0[i] + SwCol0[i] + SwAs0[i] > 0.1f)
                Celebrate(SwOff + new Vector3(SwX(i), 1.6f, -0.3f));
        }

        /// <summary>A test animation has landed: number it and say what it
        ///  means.</summary>
        private void SwFinish()
        {
            // Uses _swActK, the glass captured when the act started, and not the current pick.
            int i = _swActK;
            switch (_swAct)
            {
                case 1: // meter
                    _swDidM[i] = true;
                    SwShowMeter(_swPh[i], _swTds[i]);
                    // Fills column 1 of the table with pH and TDS. Only TDS decides the warning
                    // level of the note, so an out-of-range pH still gets the reassuring note here
                    // and is caught only by SwVerdict.
                    SetText(_swRows[i][1], AcidContent.B1(_swPh[i]) + " / " +
                            AcidContent.Bn(Mathf.RoundToInt(_swTds[i])));
                    Note(_swMsg, _swTds[i] >= 1000f
                        ? "TDS " + AcidContent.Bn(Mathf.RoundToInt(_swTds[i])) + " mg/L, মানমাত্রা ১০০০-এর অনেক বেশি। পানি লোনা।"
                        : "pH " + AcidContent.B1(_swPh[i]) + " ও TDS " + AcidContent.Bn(Mathf.RoundToInt(_swTds[i])) + " mg/L, দুটোই মানমাত্রার মধ্যে।",
                        _swTds[i] >= 1000f ? 2 : 1);
                    break;
                case 2: // arsenic kit
                    _swDidA[i] = true;
                    bool bad = _swAs[i] >= 0.05f;
                    SetText(_swRows[i][2], (bad ? "<color=#FF8787>" : "") +
                            SwAsText(_swAs[i]) + (bad ? "</color>" : ""));
                    // Both findings concern glass 0 only. _swBoilAs records that arsenic was still
                    // over the limit after that glass had been boiled.
                    if (i == 0 && bad) _swAsSeen = true;
                    if (i == 0 && bad && _swBoiled[0]) _swBoilAs = true;
                    Note(_swMsg, bad
                        ? "কিটের রং " + (_swAs[i] > 0.1f ? "বাদামি-হলুদ" : "হলুদ") +
                          ": আর্সেনিক " + SwAsText(_swAs[i]) + " mg/L, মানমাত্রা ০.০৫-এর বেশি!"
                        : "কিটের রং প্রায় সাদা: আর্সেনিক " + SwAsText(_swAs[i]) +
                          " mg/L, মানমাত্রার মধ্যে।", bad ? 2 : 1);
                    break;
                case 3: // microscope
                    _swDidB[i] = true;
                    SetText(_swRows[i][3], _swCol[i] > 0 ? "<color=#FF8787>আছে</color>" : "নেই");
                    Note(_swMsg, _swCol[i] > 0
                        ? "অণুবীক্ষণে নড়াচড়া করা জীবাণু দেখা যাচ্ছে (কলিফর্ম " +
                          AcidContent.Bn(_swCol[i]) + "/১০০ mL)।"
                        : "অণুবীক্ষণে কোনো জীবাণু নেই।", _swCol[i] > 0 ? 2 : 1);
                    break;
                case 4: // treatment
                    // A treatment clears the glass's tests, so the SwVerdict call that follows
                    // returns without scoring.
                    SwApplyTreat(i);
                    break;
            }
            SwVerdict(i);
        }

        /// <summary>What the chosen device actually does. Boiling kills
        ///  germs and says nothing about arsenic or salt.</summary>
        private void SwApplyTreat(int i)
        {
            string what;
            switch (_swTreat)
            {
                case 0: // boil
                    _swBoiled[i] = true; _swCol[i] = 0;
                    // Boiling raises arsenic by 5%, which can push a borderline glass over the
                    // limit: 0.048 becomes 0.0504, which is at or above 0.05. Only this branch
                    // sets the boiled flag.
                    _swAs[i] *= 1.05f;          // less water, same arsenic
                    what = "ফোটানোয় জীবাণু মরে গেছে। কিন্তু আর্সেনিক বা " +
                           "লবণ ফোটালে যায় না।";
                    break;
                case 1: // alum
                    // Alum removes all turbidity but only quarters the colonies, using integer
                    // division: 10 becomes 2, while 3 becomes 0.
                    _swTurb[i] = 0f; _swCol[i] = _swCol[i] / 4;
                    what = SwTurb0[i] > 0f
                        ? "ফিটকিরি ঘোলা কণা জমিয়ে তলায় বসিয়েছে, পানি পরিষ্কার দেখাচ্ছে। " +
                          "কিছু জীবাণু তবু থাকতে পারে।"
                        : "এই পানি আগেই স্বচ্ছ, ফিটকিরিতে বিশেষ বদল নেই।";
                    break;
                case 2: // chlorine
                    _swCol[i] = 0;
                    what = "ক্লোরিন জীবাণু মেরে ফেলেছে। আর্সেনিক ও লবণ এতে সরে না।";
                    break;
                default:
                    // Any other treatment index is the iron filter. It caps arsenic at 0.008,
                    // which is below the 0.01 display floor, and clears turbidity, but leaves
                    // colonies as they were.
                    _swAs[i] = Mathf.Min(_swAs[i], 0.008f); _swTurb[i] = 0f;
                    what = "লোহা-বালির ফিল্টার আর্সেনিক আটকে দিয়েছে। জীবাণু " +
                           "থাকলে আলাদা করে ফোটাতে হবে।";
                    break;
            }
            SwPaint(i);
            // The values have changed, so all earlier results are wiped and the player must run
            // all three tests again before the next verdict.
            SwClearTests(i);            // the new numbers, so test again
            ShowResult("<b>" + SwTreats[_swTreat] + ":</b> " + what +
                       " এখন আবার পরীক্ষা করুন।", 0);
        }
        #endregion

        #region Ticking

        private void UpdateSw(float dt)
        {
            if (!_swRoot) return;
            // The quiz, the fizz emitters and the bacteria keep updating even when no act is
            // running.
            QTick(_swQ, dt);
            for (int i = 0; i < 4; i++) StepFizz(_swFizz[i], dt);
            // the drifting colonies live on while one's open, too
            if (_swZoom && _swZoom.gameObject.activeSelf)
                for (int b = 0; b < _swBugs.Count; b++)
                {
                    var bug = _swBugs[b];
                    if (!bug.gameObject.activeSelf) continue;
                    // Each frame adds a small random jolt to a bug's velocity and then moves it by
                    // that velocity. A bug that leaves the 0.8 radius is pulled back onto the rim
                    // and reversed, and speed is capped at 0.3.
                    var v = _swBugV[b] + new Vector3(Rnd(-1f, 1f), Rnd(-1f, 1f),
                                                     0f) * dt * 0.6f;
                    var p = bug.localPosition + v * dt;
                    var q = new Vector2(p.x, p.y);
                    if (q.magnitude > 0.8f) { q = q.normalized * 0.8f; v = -v; }
                    _swBugV[b] = Vector3.ClampMagnitude(v, 0.3f);
                    bug.localPosition = new Vector3(q.x, q.y, -0.03f);
                    // A bug turns to face its motion only when its speed is above 0.01, so
                    // near-still bugs keep their heading instead of spinning.
                    if (v.sqrMagnitude > 1e-4f)
                        bug.localRotation = Quaternion.Euler(0, 0,
                            Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg);
                }
            if (_swAct == 0) return;
            _swT += dt;
            Vector3 o = SwOff;
            // at is the glass position in stage space for moving the probe and strip. Puff
            // positions below add SwOff, as Celebrate in SwVerdict does.
            Vector3 at = new Vector3(SwX(_swActK), 0, -0.3f);
            const float gY = 0.8096f;   // how deep the strip pad dips
            bool fin = false;

            // Meter timeline: rise to above the glass by 0.7 s, dip by 1.1 s, settle the reading
            // until 2.2 s, return home by 2.9 s, then finish.
            switch (_swAct)
            {
                case 1: // meter
                    {
                        Vector3 up = at + new Vector3(0f, 1.6f, 0f);
                        Vector3 dn = at + new Vector3(0f, 0.2f, 0f);
                        if (_swT < 0.7f)
                            _swProbe.localPosition = Vector3.Lerp(
                                _swProbeHome, up, Smooth(_swT / 0.7f));
                        else if (_swT < 1.1f)
                            _swProbe.localPosition = Vector3.Lerp(
                                up, dn, Smooth((_swT - 0.7f) / 0.4f));
                        else if (_swT < 2.2f)
                        {
                            float p = (_swT - 1.1f) / 1.1f;   // it settles
                            // The displayed pH starts at 7 with a wobble of up to 0.1 that fades
                            // to zero, while TDS climbs from 0, so both land exactly on the true
                            // values at 2.2 s.
                            SwShowMeter(Mathf.Lerp(7f, _swPh[_swActK], p) +
                                        Mathf.Sin(_swT * 30f) * 0.1f * (1f - p),
                                        _swTds[_swActK] * p);
                        }
                        else if (_swT < 2.9f)
                            _swProbe.localPosition = Vector3.Lerp(
                                dn, _swProbeHome, Smooth((_swT - 2.2f) / 0.7f));
                        else fin = true;
                        // This is true in exactly one frame, the first whose time reaches 2.2 s.
                        // For example, frames at 2.18 s then 2.23 s fire at 2.23 s, so the result
                        // is recorded once while the probe heads home.
                        if (_swT >= 2.2f && _swT - dt < 2.2f) SwFinish();
                        break;
                    }
                // Kit timeline: lift by 0.7 s, dip the pad to gY minus 0.35 by 1.1 s, tint the pad
                // until 2.0 s, then move by 2.7 s to a spot above and in front of its home, where
                // it stays until a reset.
                case 2: // arsenic kit
                    {
                        Vector3 up = at + new Vector3(0f, 1.5f, -0.1f);
                        Vector3 dn = at + new Vector3(0f, gY - 0.35f, -0.1f);
                        if (_swT < 0.7f)
                            _swStrip.localPosition = Vector3.Lerp(
                                _swStripHome, up, Smooth(_swT / 0.7f));
                        else if (_swT < 1.1f)
                            _swStrip.localPosition = Vector3.Lerp(
                                up, dn, Smooth((_swT - 0.7f) / 0.4f));
                        else if (_swT < 2.0f)
                            TintColor(_swStripTip, Color.Lerp(Color.white,
                                      SwAsColor(_swAs[_swActK]),
                                      (_swT - 1.1f) / 0.9f));
                        else if (_swT < 2.7f)
                            _swStrip.localPosition = Vector3.Lerp(dn,
                                _swStripHome + new Vector3(0, 0.6f, -0.5f),
                                Smooth((_swT - 2f) / 0.7f));
                        else fin = true;
                        // Same single-frame crossing check as the meter, but at 2.0 s, when the
                        // pad has reached its final colour.
                        if (_swT >= 2f && _swT - dt < 2f) SwFinish();
                        break;
                    }
                case 3: // microscope
                    // a second at the eyepiece
                    if (_swT >= 1.0f) { SwFinish(); fin = true; }
                    break;
                default: // treatment
                    {
                        Vector3 spot = o + at + new Vector3(0, 1.3f, 0);
                        // While boiling, the glass fizzes for 2 s and releases about ten steam
                        // puffs per second, since each frame has a dt-times-10 chance.
                        if (_swTreat == 0)
                        {
                            _swFizz[_swActK].rate = _swT < 2f ? 30f : 0f;
                            if (UnityEngine.Random.value < dt * 10f)
                                PuffAt(spot, new Vector3(Rnd(-0.1f, 0.1f),
                                    Rnd(0.4f, 0.8f), 0), Hex("f1f3f5", 0.35f),
                                    0.18f, 1.6f, 0.99f, 1.6f);
                        }
                        else if (_swTreat == 1 || _swTreat == 3)
                        {
                            float p = Mathf.Clamp01(_swT / 2f);
                            // the floc settling to the bottom
                            if (_swTurb[_swActK] > 0f)
                                TintColor(_swBk[_swActK].liquid,
                                    Color.Lerp(Hex("9c8452", 0.82f),
                                               Hex("eef6ff", 0.22f), p));
                            if (_swT < 0.4f && UnityEngine.Random.value < 0.5f)
                                PuffAt(spot, new Vector3(Rnd(-0.1f, 0.1f),
                                       -0.6f, 0), Hex("f8f9fa", 0.7f),
                                       0.05f, 0.6f, 0.97f, 0.5f);
                        }
                        else
                        {
                            // For chlorine, green drops fall during the first 0.6 s.
                            if (_swT < 0.6f && UnityEngine.Random.value < dt * 8f)
                                PuffAt(spot, new Vector3(0, -0.8f, 0),
                                       Hex("d8f5a2", 0.8f), 0.05f, 0.5f,
                                       0.97f, 0.5f);
                        }
                        // At 2.2 s the fizz is cleared and SwFinish applies the treatment's effect
                        // on the values.
                        if (_swT >= 2.2f)
                        {
                            ClearFizz(_swFizz[_swActK]);
                            SwFinish(); fin = true;
                        }
                        break;
                    }
            }
            if (!fin) return;
            // Clearing the act unlocks picking and starting, and SwUI refreshes the buttons to
            // match.
            _swAct = 0;
            SwUI();
        }
        #endregion

        #region HUD

        private void SwUI()
        {
            // Every action button gets the busy flag, so none can start a second act while one
            // plays.
            bool busy = _swAct != 0;
            ButtonState(_swMeterBtn, false, busy); ButtonState(_swKitBtn, false, busy);
            ButtonState(_swMicBtn, false, busy);   ButtonState(_swTreatBtn, false, busy);
            ButtonState(_swFresh, false, busy);
            SetPillText(_swTreatBtn, SwTreats[_swTreat] + " করুন");
            ShowActions(_swMeterBtn, _swKitBtn, _swMicBtn, _swTreatBtn,
                        _swFresh);

            // While the quiz exists and is not over, it drives the guide. Otherwise the guide
            // points at the first test not yet run on the picked glass, and at treatment once all
            // three are done.
            if (_swQ != null && !_swQ.Over)
                QGuide(_swQ);
            else
            {
                int i = _swPick;
                int phase = !_swDidM[i] ? 0 : !_swDidA[i] ? 1 :
                            !_swDidB[i] ? 2 : 3;
                Guide(new[] { "pH ও TDS মাপুন", "আর্সেনিক কিট দিন",
                              "অণুবীক্ষণে দেখুন",
                              "দরকার হলে শোধন করুন" }, phase);
                PointAll(new[] { phase == 0 ? _swMeterBtn :
                                 phase == 1 ? _swKitBtn :
                                 phase == 2 ? _swMicBtn : _swTreatBtn }, null);
            }
            // The status line states whether the glass looks cloudy, using the same 0.3 turbidity
            // limit as SwVerdict, and how many of the three tests have been run.
            if (_swNow)
                SetText(_swNow, "<b>" + SwNames[_swPick] + "</b>" +
                        (_swBoiled[_swPick] ? " (ফোটানো)" : "") +
                        "\nদেখতে: " + (_swTurb[_swPick] > 0.3f ? "ঘোলা" : "স্বচ্ছ") +
                        " · পরীক্ষা হয়েছে: " + AcidContent.Bn((_swDidM[_swPick] ? 1 : 0) +
                        (_swDidA[_swPick] ? 1 : 0) + (_swDidB[_swPick] ? 1 : 0)) + "/৩");
            UpdateBadge();
        }

        /// <summary>
        /// Counts the completed tests the same way as the status line in SwUI, so the badge and the
        /// status text always agree.
        /// </summary>
        private string SwBadge() =>
            SwNames[_swPick] + " · পরীক্ষা " +
            AcidContent.Bn((_swDidM[_swPick] ? 1 : 0) + (_swDidA[_swPick] ? 1 : 0) +
               (_swDidB[_swPick] ? 1 : 0)) + "/৩";
        #endregion
    }
}
