/*
 * Builds and runs the SI section of the measurement lab, which has four modes: a unit wheel, a
 * prefix staircase with a conversion arrow, a log-scale magnitude ladder and a scrolling event
 * timeline. SiSetMode picks the active mode (always 3 when Part is 4) and shows only that mode's
 * scene root and panel section. SiClick, SiStep and the panel callbacks send input to the pick
 * methods for the active mode; each pick updates the shared selection fields and then calls SiUI
 * to refresh buttons and guidance. UpdateSi runs every frame and animates from those same fields.
 * The build methods must run first, because they fill _siStep, _siRung, _siBead and the other
 * collections that everything else indexes into.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    // ──────────────────────────────────────────────────────────────────────
    //
    // MeasureLab — SI units and orders of magnitude. Every part except 4
    // offers the unit wheel, the prefix stairs and the magnitude ladder.
    // Part 4 shows only the event timeline.
    //
    // ──────────────────────────────────────────────────────────────────────
    public partial class MeasureLab
    {
        // ── prefix stairs ─────────────────────────────────────────────────
        void BuildSiStairs(Transform R)
        {
            // Builds one step per prefix, using the first 14 entries of MeasureContent.Prefixes,
            // and stores each step in _siStep so that clicks and the arrow can find it by index.
            _siStairs = Node("Prefix Stairs", R).transform;
            var host = _siStairs;

            for (int i = 0; i < 14; i++)
            {
                var p = MeasureContent.Prefixes[i];
                // Steps are 0.65 apart: i = 0 sits at -4.23 and i = 13 at 4.22, so the row is
                // roughly centred on the host.
                float x = -4.23f + i * 0.65f;
                // Height grows linearly with the exponent, so the staircase rises with the prefix:
                // exp -15 gives 0.30 and exp 0 gives 0.30 + 15 × 0.095 = 1.725.
                float h = 0.30f + (p.exp + 15) * 0.095f;
                // Hue runs from 0.58 on the first step to 0.02 on the last, giving an even colour
                // sweep across the 14 steps.
                var col = Color.HSVToRGB(Mathf.Lerp(0.58f, 0.02f, i / 13f), 0.55f, 0.95f);

                // An empty symbol is named "none" in the hierarchy and drawn as a dash on the face
                // below.
                var st = Node("Step " + (p.sym == "" ? "none" : p.sym), host).transform;
                // The step's position is written only when _fresh is set.
                if (_fresh) st.localPosition = new Vector3(x, 0f, 0f);
                _siStep[i] = st;

                Box(st, "Block", Lit("si_step_" + i, col, 0.5f, 0.05f, Color.black), new Vector3(0f, h / 2f, 0f), new Vector3(0.58f, h, 0.7f));
                var sym = Print(st, p.sym == "" ? "–" : p.sym, Hex("212529"), 3.4f, new Vector3(0f, h - 0.22f, -0.36f), TextAlignmentOptions.Center, "Symbol");
                sym.fontStyle = FontStyles.Bold;
                Print(st, Pow(p.exp), Hex("212529"), 1.7f, new Vector3(0f, h - 0.5f, -0.36f), TextAlignmentOptions.Center, "Power");
                Print(st, p.name, Hex("343a40"), 1.15f, new Vector3(0f, 0.16f, -0.36f), TextAlignmentOptions.Center, "Name");
                // SiClick picks against this "Top" child, and UpdateSi anchors the arrow ends to
                // it, so both depend on this exact name.
                Node("Top", st).transform.localPosition = new Vector3(0f, h + 0.05f, 0f);   // the pickable face
            }

            // The arrow is a unit cube; UpdateSi places, rotates and stretches it every frame
            // between the two chosen steps.
            _siArrow = Box(host, "Jump", Unlit("si_jump", Hex("ffd43b")), Vector3.zero, Vector3.one).transform;
            _siArrowTag = Label(host, "", Hex("ffd43b"), 3.2f, "Jump Label");
        }

        /// <summary>
        /// Converts _siValue from prefix _siFrom to prefix _siTo as v × 10^(a − b). For example,
        /// with a.exp = 3, b.exp = 0 and v = 5, d = 3 and the result reads "5,000".
        /// </summary>
        string SiConvText()
        {
            var a = MeasureContent.Prefixes[_siFrom];
            var b = MeasureContent.Prefixes[_siTo];
            int d = a.exp - b.exp;                       // n = v x 10^(a - b)
            string unit = SiQtyUnit[_siQty];

            string scaled;
            // For |d| ≤ 6 the product is written out in full: positive d uses thousands
            // separators, and negative d uses up to six decimals with trailing zeros dropped (d =
            // -2 with v = 5 gives "0.05"). Larger shifts stay in power form.
            if (d >= 0 && d <= 6) scaled = MeasureContent.Bn((_siValue * Math.Pow(10, d)).ToString("#,0", CultureInfo.InvariantCulture));
            else if (d < 0 && d >= -6) scaled = MeasureContent.Bn((_siValue * Math.Pow(10, d)).ToString("0.######", CultureInfo.InvariantCulture));
            else scaled = MeasureContent.Bn(_siValue) + " × " + Pow(d);

            // The middle term restates the value in the bare unit using the source exponent,
            // before the bold final result.
            return MeasureContent.Bn(_siValue) + " " + a.sym + unit + " = " + MeasureContent.Bn(_siValue) + " × " + Pow(a.exp) + " " + unit
                 + " = <b>" + scaled + " " + b.sym + unit + "</b>";
        }

        /// <summary>
        /// Each conversion control (spinner, quantity, from, to, swap, step click) ends here, so
        /// pills, spinner text, result text and step heights always agree with the fields.
        /// </summary>
        void SiConvUpdate()
        {
            MarkChoice(_siFromPills, _siFrom);
            MarkChoice(_siToPills, _siTo);
            MarkChoice(_siQtyPills, _siQty);
            if (_siSpin != null) SetText(_siSpin.value, MeasureContent.Bn(_siValue));
            SetText(_siConv, SiConvText());

            // Only the two stairs the arrow joins are raised.
            for (int i = 0; i < 14; i++)
                if (_siStep[i])
                {
                    var p = _siStep[i].localPosition;
                    // When from and to are the same index, only that one step is lifted.
                    float up = (i == _siFrom || i == _siTo) ? 0.12f : 0f;
                    _siStep[i].localPosition = new Vector3(p.x, up, p.z);
                }
            SiUI();
        }

        void SiDoConvert()
        {
            // The flag is set only for a conversion from the "k" prefix to the "m" prefix; ResetSi
            // clears it.
            if (MeasureContent.Prefixes[_siFrom].sym == "k" && MeasureContent.Prefixes[_siTo].sym == "m")
                _siConvKm = true;
            ShowResult(SiConvText(), 1);
            Click(0.5f, 1.1f);
            SiUI();
        }

        // ── magnitude ladder ──────────────────────────────────────────────
        void BuildSiLadder(Transform R)
        {
            // Creates a fixed pool of 8 rungs, each with a bead, an arm and a tag. SiLadderLayout
            // later positions them and hides the ones the current quantity does not use.
            _siLadder = Node("Magnitude Ladder", R).transform;
            var host = _siLadder;

            Box(host, "Base", DarkSteel, new Vector3(0f, 0.06f, 0f), new Vector3(1.4f, 0.12f, 1f));
            Cyl(host, "Pole", SteelMat, new Vector3(0f, 2.25f, 0f), new Vector3(0.09f, 4.3f, 0.09f), Quaternion.identity);
            _siLadderTitle = Label(host, "", Hex("e9ecef"), 3.0f, "Title");
            _siLadderTitle.transform.localPosition = new Vector3(0f, 4.65f, 0f);

            for (int i = 0; i < 8; i++)
            {
                var rung = Node("Rung " + i, host).transform;
                // The material is passed as a factory, so it is built only when Ball needs it.
                Ball(rung, "Bead", 0.13f, () => Lit("si_rung_bead", Hex("4dabf7"), 0.7f, 0.1f, Hex("4dabf7") * 0.25f));
                // The arm starts as a unit box; SiLadderLayout sets its offset and its thin scale
                // per side.
                Box(rung, "Arm", SteelMat, Vector3.zero, Vector3.one);
                var tag = Label(rung, "", Hex("f1f3f5"), 2.1f, "Tag");
                _siRung.Add(rung);
                _siRungTag.Add(tag);
            }

            // Selection ring; UpdateSi moves it onto the picked bead each frame.
            _siLadderSel = Torus(host, "Selected", 0.2f, 0.025f,
                Lit("si_select", Hex("ffd43b"), 0.4f, 0f, Hex("ffd43b") * 0.9f), Vector3.zero, Quaternion.Euler(90, 0, 0)).transform;
        }

        // Lay out the rungs for the chosen quantity: exponents become heights
        // so the spine itself is a log scale.
        void SiLadderLayout()
        {
            // Exponents are scanned for their range, and span adds 1 so that mantissas up to 10
            // fit. For example, exponents 26 and -15 give span 42, placing heights between 0.35
            // and 4.25.
            var data = MeasureContent.Ladders[_siLadderQ];
            int eMin = int.MaxValue, eMax = int.MinValue;
            foreach (var m in data) { eMin = Mathf.Min(eMin, m.e); eMax = Mathf.Max(eMax, m.e); }
            float span = Mathf.Max(1f, eMax + 1 - eMin);

            SetLabel(_siLadderTitle, MeasureContent.LadderNames[_siLadderQ] + " (" + MeasureContent.LadderUnits[_siLadderQ] + ") · লগ স্কেল", Hex("e9ecef"));
            for (int i = 0; i < _siRung.Count; i++)
            {
                var r = _siRung[i];
                if (!r) continue;
                bool used = i < data.Length;
                r.gameObject.SetActive(used);
                if (!used) continue;
                var m = data[i];
                // Mantissas below 1 are treated as 1, so the log term never goes negative and no
                // rung drops below eMin.
                float hz = m.e + Mathf.Log10(Mathf.Max(1f, m.m));          // log10 of the value
                float y = 0.35f + (hz - eMin) / span * 3.9f;
                // Even rungs go left and odd rungs go right, so neighbouring labels do not overlap
                // on one side.
                float side = i % 2 == 0 ? -1f : 1f;
                r.localPosition = new Vector3(0f, y, 0f);
                var bead = r.Find("Bead"); if (bead) bead.localPosition = new Vector3(side * 0.55f, 0f, 0f);
                var arm = r.Find("Arm"); if (arm) { arm.localPosition = new Vector3(side * 0.28f, 0f, 0f); arm.localScale = new Vector3(0.5f, 0.03f, 0.03f); }
                var tag = _siRungTag[i];
                if (tag)
                {
                    tag.text = P(m.name + " · " + MeasureContent.Bn(m.m, "0.#") + "×" + Pow(m.e) + " " + MeasureContent.LadderUnits[_siLadderQ]);
                    tag.alignment = side < 0 ? TextAlignmentOptions.MidlineRight : TextAlignmentOptions.MidlineLeft;
                    // The pivot sits on the edge next to the pole, so the text grows outward, away
                    // from the pole.
                    tag.rectTransform.pivot = new Vector2(side < 0 ? 1f : 0f, 0.5f);
                    tag.transform.localPosition = new Vector3(side * 0.78f, 0f, 0f);
                }
            }
        }

        /// <summary>
        /// The index is clamped into the current quantity's list, then the entry's description is
        /// written to both the panel body and the note.
        /// </summary>
        void SiPickLadder(int k)
        {
            var data = MeasureContent.Ladders[_siLadderQ];
            _siLadderI = Mathf.Clamp(k, 0, data.Length - 1);
            var m = data[_siLadderI];
            string desc = "<b>" + m.name + "</b> ≈ " + MeasureContent.Bn(m.m, "0.#") + " × " + Pow(m.e) + " " + MeasureContent.LadderUnits[_siLadderQ];
            if (_siLadderI + 1 < data.Length)
            {
                var n = data[_siLadderI + 1];
                // Only exponents are compared and mantissas are ignored; for example, e = 26 next
                // to e = 21 reads as 10^5 times larger. The last entry gets no comparison line.
                int d = m.e - n.e;
                desc += "\nপরের ধাপ (" + n.name + ") থেকে প্রায় " + Pow(d) + " গুণ বড়।";
            }
            SetText(_siLadderBody, desc);
            Note(_siMsg, desc);
            Click(0.4f, 1.3f);
            SiUI();
        }

        // ── event timeline ────────────────────────────────────────────────
        void BuildSiTimeline(Transform R)
        {
            // Fixed posts at x = ±4.6 frame a sliding track; the events sit on _siTrack at i ×
            // SiTlGap, and UpdateSi shifts the whole track to bring the selected one to the
            // centre.
            _siTimeline = Node("Timeline", R).transform;
            var host = _siTimeline;

            // A rail with uprights at either end; the events ride the middle.
            for (int s = -1; s <= 1; s += 2)
            {
                Box(host, "Post Foot", DarkSteel, new Vector3(s * 4.6f, 0.04f, 0.4f), new Vector3(0.6f, 0.08f, 0.5f));
                Cyl(host, "Post", Chrome, new Vector3(s * 4.6f, 0.55f, 0.4f), new Vector3(0.07f, 1f, 0.07f), Quaternion.identity);
            }
            Box(host, "Rail Back", Lit("timeline_rail3", Hex("9aa6b8"), 0.55f, 0.4f, Hex("9aa6b8") * 0.3f), new Vector3(0f, 1.1f, 0.4f), new Vector3(9.6f, 0.1f, 0.3f));

            _siTrack = Node("Track", host).transform;
            int n = MeasureContent.Events.Length;
            // The rail is centred on the run of events and extends 0.3 past each end; with 10
            // events it spans 9 × SiTlGap + 0.6.
            float span = (n - 1) * SiTlGap;
            Box(_siTrack, "Rail", SteelMat, new Vector3(span * 0.5f, 1.1f, 0f), new Vector3(span + 0.6f, 0.06f, 0.06f));

            for (int i = 0; i < n; i++)
            {
                var ev = MeasureContent.Events[i];
                var col = Hex(MeasureContent.Eras[ev.era].col);
                var bead = Node("Event " + i, _siTrack).transform;
                // As with the stairs, the bead position is written only when _fresh is set.
                if (_fresh) bead.localPosition = new Vector3(i * SiTlGap, 1.1f, 0f);
                // The material name is keyed by the era colour, so events of the same era share
                // one name.
                Ball(bead, "Bead", 0.12f, () => Lit("tl_bead_" + MeasureContent.Eras[ev.era].col, col, 0.7f, 0.05f, col * 0.35f));

                // Dates alternate above and below the rail so neighbours never collide.
                var lab = Label(bead, MeasureContent.Bn(Mathf.Abs(Mathf.FloorToInt(ev.year))) + (ev.year < 0 ? " খ্রি.পূ." : ""), Hex("ced4da"), 1.9f, "Year");
                lab.transform.localPosition = new Vector3(0f, i % 2 == 0 ? -0.36f : 0.36f, 0f);

                _siBead.Add(bead);
                _siBeadYear.Add(lab);
            }

            // Selected-event marker; its x is recomputed every frame in UpdateSi
            // from the selected event and the current track offset.
            _siSelRing = Torus(host, "Selected", 0.21f, 0.03f,
                Lit("si_select", Hex("ffd43b"), 0.4f, 0f, Hex("ffd43b") * 0.9f), new Vector3(0f, 1.1f, 0f), Quaternion.Euler(90, 0, 0)).transform;
            // The label above the rail shows the selected event's year and who.
            _siEventTag = Label(host, "", Color.white, 3.3f, "Event Label");
            _siEventTag.transform.localPosition = new Vector3(0f, 2.0f, 0f);
        }

        /// <summary>
        /// Clamps the index, records era 4 in _siSawBose (cleared by ResetSi), highlights the
        /// event's era pill, and writes the header, body and floating tag in the era colour.
        /// </summary>
        void SiPickEvent(int k)
        {
            int n = MeasureContent.Events.Length;
            _siEvent = Mathf.Clamp(k, 0, n - 1);
            var ev = MeasureContent.Events[_siEvent];
            if (ev.era == 4) _siSawBose = true;
            MarkChoice(_siEraPills, ev.era);

            string col = MeasureContent.Eras[ev.era].col;
            SetText(_siEventHead, "<color=#" + col + "><b>" + MeasureContent.Year(ev.year) + "</b></color> · " + ev.who);
            SetText(_siEventBody, ev.what + "\n\n<size=85%><color=#" + col + ">● " + MeasureContent.Eras[ev.era].name + "</color></size>");
            SetLabel(_siEventTag, "<color=#" + col.TrimStart('#') + ">" + MeasureContent.Year(ev.year) + "</color>\n" + ev.who, Color.white);
            Click(0.3f, 1.4f);
            SiUI();
        }

        /// <summary>
        /// Jumps to the first event of the given era; if no event matches, nothing changes.
        /// </summary>
        void SiEra(int era)
        {
            int n = MeasureContent.Events.Length;
            for (int i = 0; i < n; i++) if (MeasureContent.Events[i].era == era) { SiPickEvent(i); return; }
        }

        // ── mode ─────────────────────────────────────────────────────────
        bool IsHis => Part == 4;

        /// <summary>
        /// Outside Part 4 the mode is clamped to 0..2, so the timeline is reachable only in Part 4.
        /// The index selects matching entries in _siModeRoots, _siInfoRoots and the four scene
        /// roots.
        /// </summary>
        void SiSetMode(int m)
        {
            _siMode = IsHis ? 3 : Mathf.Clamp(m, 0, 2);
            MarkModes(_siModePills, _siMode);
            for (int i = 0; i < 4; i++)
            {
                if (_siModeRoots[i]) _siModeRoots[i].SetActive(i == _siMode);
                if (_siInfoRoots[i]) _siInfoRoots[i].SetActive(i == _siMode);
            }
            if (_siWheel) _siWheel.gameObject.SetActive(_siMode == 0);
            if (_siStairs) _siStairs.gameObject.SetActive(_siMode == 1);
            if (_siLadder) _siLadder.gameObject.SetActive(_siMode == 2);
            if (_siTimeline) _siTimeline.gameObject.SetActive(_siMode == 3);
            // Any mode change stops timeline autoplay.
            _siAuto = false;

            switch (_siMode)
            {
                case 0:
                    SetExtents(2.6f, 2.45f);
                    Note(_siMsg, "চাকার যেকোনো রঙিন অংশে চাপ দিন: সেই মৌলিক এককের সংজ্ঞা আর ধ্রুবক দেখাবে।");
                    break;
                case 1:
                    SetExtents(4.7f, 2.2f);
                    Note(_siMsg, "সংখ্যা, কোন উপসর্গ থেকে আর কোন উপসর্গে বেছে নিন। সিঁড়ির ধাপে চাপ দিলেও \"যেখানে\" বদলায়।");
                    break;
                case 2:
                    SetExtents(3.6f, 2.5f);
                    // The ladder is laid out again on entry, so it reflects the current
                    // _siLadderQ.
                    SiLadderLayout();
                    Note(_siMsg, "মহাবিশ্বের সবচেয়ে বড় থেকে সবচেয়ে ছোট — প্রতিটি পুঁতিতে চাপ দিন।");
                    break;
                default:
                    SetExtents(4.8f, 1.9f);
                    Note(_siMsg, "সময়রেখার পুঁতিতে চাপ দিন, অথবা নিচের \"পরের\" চাপুন। রঙ দেখে যুগ চেনা যায়।");
                    break;
            }
            HideMagnifier();
            SiUI();
        }

        /// <summary>
        /// Each mode picks against its own transforms. On a miss the case breaks and nothing
        /// changes; on a hit it returns after updating.
        /// </summary>
        void SiClick(Vector2 pos)
        {
            switch (_siMode)
            {
                case 0:
                {
                    int k = Pick(pos, _siWedgePick); if (k < 0) break;
                    SiPickUnit(k); return;
                }
                case 1:
                {
                    // The target list is rebuilt on each click from the "Top" children; a missing
                    // step leaves a null entry, which keeps the indices aligned with _siStep.
                    var tops = new Transform[14];
                    for (int i = 0; i < 14; i++) tops[i] = _siStep[i] ? _siStep[i].Find("Top") : null;
                    int k = Pick(pos, tops); if (k < 0) break;
                    // A step click changes only the destination prefix; the source is set from the
                    // panel.
                    _siTo = k; SiConvUpdate(); return;
                }
                case 2:
                {
                    var beads = new List<Transform>();
                    foreach (var r in _siRung) beads.Add(r ? r.Find("Bead") : null);
                    int k = Pick(pos, beads); if (k < 0) break;
                    SiPickLadder(k); return;
                }
                default:
                {
                    int k = Pick(pos, _siBead); if (k < 0) break;
                    // A manual pick stops autoplay so it cannot move the selection straight away.
                    _siAuto = false;
                    SiPickEvent(k); return;
                }
            }
        }

        // ── reset / update / UI ──────────────────────────────────────────
        void ResetSi()
        {
            // The order matters: defaults first, then a unit and an event are picked so every view
            // has a valid selection, and SiSetMode runs last to show the right roots and refresh
            // the UI.
            _siSeen.Clear();
            _siConvKm = _siSawBose = false;
            _siFrom = 3; _siTo = 9; _siQty = 0; _siValue = 5;
            _siLadderQ = 0; _siLadderI = -1; _siAuto = false;
            MarkChoice(_siLadderPills, 0);
            SiPickUnit(1);                               // a unit is always held
            SiConvUpdate();
            SiPickEvent(MeasureContent.Events.Length - 1); // and an event
            // Snaps the track to the target UpdateSi will aim for, so the timeline starts on the
            // last event instead of sliding there.
            _siTrackX = -_siEvent * SiTlGap;
            SetText(_siLadderBody, "একটি পুঁতিতে চাপ দিন।");
            SetTitle(MeasureContent.PartLabels[Part], Color.white);
            SetDrag(null, null);
            QRestart(_siQ);
            SiSetMode(IsHis ? 3 : 0);
        }

        void UpdateSi(float dt)
        {
            // Nothing runs until the SI root exists.
            if (!_siRoot) return;
            QTick(_siQ, dt);
            HideMagnifier();

            if (_siMode == 0)
            {
                const float wedgeArc = 51.42857f;               // 360 / 7
                for (int i = 0; i < 7; i++)
                {
                    var w = _siWedge[i]; if (!w) continue;
                    // The selected wedge slides out along its centre line.
                    float ar = (90f - wedgeArc * (i + 0.5f)) * Mathf.Deg2Rad;
                    // The angle is the wedge's centre line, measured clockwise from the top; i = 0
                    // gives 90 − 25.7 = 64.3°. The chosen wedge moves 0.16 outward and 0.14 toward
                    // -z.
                    var t = i == _siUnit ? new Vector3(Mathf.Cos(ar) * 0.16f, Mathf.Sin(ar) * 0.16f, -0.14f) : Vector3.zero;
                    // Frame-rate-independent easing: each frame covers 1 − e^(−10·dt) of the
                    // remaining gap, about 15% at 60 fps.
                    w.localPosition = Vector3.Lerp(w.localPosition, t, 1f - Mathf.Exp(-dt * 10f));
                }
                // Wheel mode returns early, so the stairs, ladder and timeline code below never
                // runs for it.
                return;
            }

            if (_siMode == 1 && _siArrow && _siStep[_siFrom] && _siStep[_siTo])
            {
                var a0 = _siStep[_siFrom].Find("Top");
                var a1 = _siStep[_siTo].Find("Top");
                if (a0 && a1)
                {
                    // Both ends are taken in stairs space and lifted 0.25 above the step tops, so
                    // the arrow floats over the blocks.
                    var p0 = _siStairs.InverseTransformPoint(a0.position) + new Vector3(0f, 0.25f, 0f);
                    var p1 = _siStairs.InverseTransformPoint(a1.position) + new Vector3(0f, 0.25f, 0f);
                    var d = p1 - p0;
                    _siArrow.gameObject.SetActive(_siFrom != _siTo);
                    _siArrow.localPosition = (p0 + p1) * 0.5f;
                    // The cube's x axis is turned along the gap and then scaled to its length; a
                    // near-zero gap falls back to the plain x axis.
                    _siArrow.localRotation = Quaternion.FromToRotation(Vector3.right, d.sqrMagnitude > 1e-6f ? d.normalized : Vector3.right);
                    _siArrow.localScale = new Vector3(d.magnitude, 0.05f, 0.05f);
                    // Uses the same exponent difference as SiConvText, so the arrow label matches
                    // the written conversion.
                    int steps = MeasureContent.Prefixes[_siFrom].exp - MeasureContent.Prefixes[_siTo].exp;
                    SetLabel(_siArrowTag, "× " + Pow(steps), Hex("ffd43b"));
                    _siArrowTag.transform.localPosition = (p0 + p1) * 0.5f + new Vector3(0f, 0.4f, -0.2f);
                }
            }
            else if (_siMode == 2 && _siLadderSel)
            {
                // The ring stays hidden while _siLadderI is -1, which ResetSi and a quantity
                // change both set.
                bool has = _siLadderI >= 0 && _siLadderI < _siRung.Count && _siRung[_siLadderI];
                _siLadderSel.gameObject.SetActive(has);
                if (has)
                {
                    var bead = _siRung[_siLadderI].Find("Bead");
                    if (bead) _siLadderSel.position = bead.position;
                }
            }
            else if (_siMode == 3 && _siTrack)
            {
                // Autoplay moves on one event every timelineAutoSeconds and switches itself off
                // once the last event is reached.
                if (_siAuto)
                {
                    _siAutoT += dt;
                    if (_siAutoT >= timelineAutoSeconds)
                    {
                        _siAutoT = 0f;
                        if (_siEvent >= MeasureContent.Events.Length - 1) _siAuto = false;
                        else SiPickEvent(_siEvent + 1);
                    }
                }
                float want = -_siEvent * SiTlGap;
                // Same easing as the wedges at rate 6, so the track glides more slowly toward
                // -_siEvent × SiTlGap.
                _siTrackX = Mathf.Lerp(_siTrackX, want, 1f - Mathf.Exp(-dt * 6f));
                var p = _siTrack.localPosition;
                _siTrack.localPosition = new Vector3(_siTrackX, p.y, p.z);

                // Only beads near the centre are shown; visibility uses each
                // bead's own x plus the current track offset.
                for (int i = 0; i < _siBead.Count; i++)
                {
                    var b = _siBead[i];
                    if (!b) continue;
                    // A bead's offset from the host is i × SiTlGap + _siTrackX; it is shown only
                    // within 4.5, just inside the posts at 4.6. activeSelf is checked first to
                    // avoid redundant SetActive calls.
                    bool near = Mathf.Abs(i * SiTlGap + _siTrackX) < 4.5f;
                    if (b.gameObject.activeSelf != near) b.gameObject.SetActive(near);
                    if (!near) continue;
                    int dist = Mathf.Abs(i - _siEvent);
                    b.localScale = Vector3.one * (i == _siEvent ? 1.5f : 1f);
                    // Year labels are hidden on the selected bead, whose year the large tag
                    // already shows, and on beads more than 5 places away.
                    if (_siBeadYear[i]) _siBeadYear[i].gameObject.SetActive(dist <= 5 && i != _siEvent);
                }
                if (_siSelRing) _siSelRing.localPosition = new Vector3(_siEvent * SiTlGap + _siTrackX, 1.1f, 0f);
            }
        }

        /// <summary>
        /// Sets the play button's toggle state, shows each mode's action buttons, relabels
        /// prev/next, and shows the quiz guide while _siQ is running or the static steps otherwise.
        /// </summary>
        void SiUI()
        {
            ButtonState(_siPlay, _siAuto);
            switch (_siMode)
            {
                case 0: ShowActions(_siPrev, _siNext); break;
                case 1: ShowActions(_siSwap, _siConvert); break;
                case 2: ShowActions(_siPrev, _siNext); break;
                default: ShowActions(_siPrev, _siPlay, _siNext); break;
            }
            // Mode 2 relabels prev/next as bigger/smaller steps because the ladder runs from
            // largest to smallest.
            SetPillText(_siPrev, _siMode == 0 ? "আগের একক" : _siMode == 2 ? "বড় ধাপে" : "আগের ঘটনা");
            SetPillText(_siNext, _siMode == 0 ? "পরের একক" : _siMode == 2 ? "ছোট ধাপে" : "পরের ঘটনা");

            if (_siQ != null && !_siQ.Over) QGuide(_siQ);
            else
            {
                Guide(IsHis
                    ? new[] { "১. যুগ বা পুঁতি বেছে নিন", "২. ডানে বিস্তারিত পড়ুন" }
                    : new[] { "১. মোড বেছে নিন", "২. মডেলে চাপ দিন", "৩. ডানে বিস্তারিত পড়ুন" }, IsHis ? 1 : 2);
                PointAll();
            }
            UpdateBadge();
        }

        /// <summary>
        /// Returns a one-line summary of the current mode's selection for the badge.
        /// </summary>
        string SiBadge()
        {
            switch (_siMode)
            {
                case 0: return "মৌলিক একক: " + MeasureContent.Units[_siUnit].name + " (" + MeasureContent.Units[_siUnit].sym + ")";
                case 1: return "উপসর্গ: " + MeasureContent.Prefixes[_siFrom].name + " → " + MeasureContent.Prefixes[_siTo].name;
                case 2: return "বড় থেকে ছোট: " + MeasureContent.LadderNames[_siLadderQ];
                default: return "সময়রেখা: " + MeasureContent.Year(MeasureContent.Events[_siEvent].year);
            }
        }

        // Generic prev/next routed per mode.
        void SiStep(int dir)
        {
            // Mode 1 has no case, but SiUI does not show prev/next in that mode. In the ladder,
            // the first press from no selection lands on entry 0, and SiPickLadder clamps the
            // ends.
            switch (_siMode)
            {
                case 0: SiPickUnit(_siUnit + dir); break;
                case 2: SiPickLadder(_siLadderI < 0 ? 0 : _siLadderI + dir); break;
                default: _siAuto = false; SiPickEvent(_siEvent + dir); break;
            }
        }

        void BuildSiControls(Transform content)
        {
            // The sections are added in the same order as the mode indices 0..3, so
            // _siModeRoots[i] matches _siMode i. Part 4 gets no mode pills, because SiSetMode
            // forces the timeline there.
            var root = VBox(content, ActionGap, "SI Panel");

            if (!IsHis) _siModePills = Modes(root, new[] { MeasureContent.SiModes[0], MeasureContent.SiModes[1], MeasureContent.SiModes[2] }, SiSetMode);

            // ── unit wheel ──────────────────────────────────────────────
            var uSec = VBox(root, ActionGap, "Units Mode");
            var units = new string[7];
            for (int i = 0; i < 7; i++) units[i] = MeasureContent.Units[i].sym + " · " + MeasureContent.Units[i].name;
            RectTransform uCard;
            // uCard is only an out target here and is overwritten by each later Choices call.
            _siUnitPills = Choices(uSec, "সাতটি মৌলিক একক", units, 15f, SiPickUnit, out uCard);
            _siModeRoots[0] = uSec.gameObject;

            // ── prefix stairs ───────────────────────────────────────────
            var pSec = VBox(root, ActionGap, "Prefix Mode");
            // The spinner adds ±1 or ±10 and keeps the value within 1..999; for example, 995 + 10
            // stays at 999.
            _siSpin = MakeSpin(pSec, "সংখ্যা", new[] { -10, -1, 1, 10 }, k => { _siValue = Mathf.Clamp(_siValue + k, 1, 999); SiConvUpdate(); });
            // The pill index selects the unit symbol from SiQtyUnit.
            _siQtyPills = Choices(pSec, "একক", new[] { "মিটার (m)", "গ্রাম (g)", "সেকেন্ড (s)" }, 15f, k => { _siQty = k; SiConvUpdate(); }, out uCard);
            var pre = new string[14];
            for (int i = 0; i < 14; i++) pre[i] = MeasureContent.Prefixes[i].sym == "" ? "উপসর্গ নেই" : MeasureContent.Prefixes[i].sym + " " + MeasureContent.Prefixes[i].name;
            _siFromPills = Choices(pSec, "যে উপসর্গ থেকে", pre, ActionPad, k => { _siFrom = k; SiConvUpdate(); }, out uCard);
            _siToPills = Choices(pSec, "যে উপসর্গে", pre, ActionPad, k => { _siTo = k; SiConvUpdate(); }, out uCard);
            var conv = Card(pSec, "Conversion", CPanelCard, 12f, new RectOffset(12, 12, 10, 10), 4);
            _siConv = InfoText(conv, "", 17f, CInk, "Result");
            _siModeRoots[1] = pSec.gameObject;

            // ── ladder ──────────────────────────────────────────────────
            var lSec = VBox(root, ActionGap, "Ladder Mode");
            // Changing the quantity clears the picked rung and lays out the ladder again at once.
            _siLadderPills = Choices(lSec, "কোন রাশি", MeasureContent.LadderNames, 16f, k =>
            {
                _siLadderQ = k; _siLadderI = -1; MarkChoice(_siLadderPills, k);
                SiLadderLayout(); SetText(_siLadderBody, "একটি পুঁতিতে চাপ দিন।"); SiUI();
            }, out uCard);
            _siModeRoots[2] = lSec.gameObject;

            // ── timeline ────────────────────────────────────────────────
            var tSec = VBox(root, ActionGap, "Timeline Mode");
            var eras = new string[MeasureContent.Eras.Length];
            for (int i = 0; i < eras.Length; i++) eras[i] = MeasureContent.Eras[i].name;
            _siEraPills = Choices(tSec, "যুগ (চাপ দিলে প্রথম ঘটনায় যাবে)", eras, ActionPad, SiEra, out uCard);
            _siModeRoots[3] = tSec.gameObject;

            // ── predictions ─────────────────────────────────────────────
            if (showPredictions) _siAsk = MakeAsk(root, "SI Ask", 3, k => QPick(_siQ, k));
            NoteCard(root, out _siMsg);
            _siPrev = ActionButton("আগের", () => SiStep(-1));
            _siNext = ActionButton("পরের", () => SiStep(1));
            // Toggling restarts the timer, and starting from the last event first rewinds to event
            // 0 so there is something to play.
            _siPlay = ActionButton("অটো চালান", () =>
            {
                _siAuto = !_siAuto; _siAutoT = 0f;
                if (_siAuto && _siEvent >= MeasureContent.Events.Length - 1) SiPickEvent(0);
                SiUI();
            });
            _siSwap = ActionButton("উল্টে দিন", () =>
            {
                // The swap reverses the conversion direction, which also flips the sign of the
                // arrow's exponent.
                int t = _siTo; _siTo = _siFrom; _siFrom = t;
                SiConvUpdate();
            });
            _siConvert = ActionButton("রূপান্তর করুন", SiDoConvert);

            // The panel root is stored under the current Part in _ctrlRoots.
            _ctrlRoots[Part] = root.gameObject;
        }
    }
}
