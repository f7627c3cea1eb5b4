/*
 * Builds and refreshes the two side panels of the equilibrium lab: a control panel with mode tabs,
 * reaction pills, guided steps, free sliders, a catalyst switch, a challenge checklist and action
 * buttons, and an info page with a tug-of-war bar, golden atom card, yield meter, rate and
 * concentration graphs and a notebook. The two Build methods create the widgets and keep
 * references in fields. PanelLoad resets those widgets to the current reaction and mode. EqUI
 * decides which controls show and where the pointer goes, and PanelTick redraws the live visuals
 * from the current rates and sample history. Layout and styling steps are guarded by _fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium
{
    // The side panels of the equilibrium lab: the controls and the explanation page.
    public partial class EquilibriumLab
    {
        // ------------------------------------------------------------- panel 1
        void BuildEqControls(Transform content)
        {
            var panel = VBox(content, 10, "Le Chatelier Panel");
            // The mode callback calls SetEqMode only when the picked index differs from _eqMode,
            // so clicking the active tab again does nothing.
            _eqModes = Modes(panel, new[] { "১ · ধাপে ধাপে পরীক্ষা", "২ · নিজে চালান ও চ্যালেঞ্জ" },
                m => { if (m != _eqMode) SetEqMode(m); });
            // Pill labels are taken from each reaction's chip in Rxs order, so a pill's index is
            // the reaction index that LoadRx receives.
            var rxNames = new string[Rxs.Length];
            for (int i = 0; i < Rxs.Length; i++) rxNames[i] = Rxs[i].chip;
            _eqRxPills = Choices(panel, "বিক্রিয়া বাছুন", rxNames, 16f, LoadRx, out _);

            // ---- guided steps
            _eqGuideBox = Card(panel, "Guide List", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 7);
            Section(_eqGuideBox, "পথনির্দেশ: এই ক্রমে করুন");
            // The lists are cleared before refilling so their indices stay aligned with
            // GuideSteps; EqUI reads GuideSteps[i] for every entry in _eqGuideText.
            _eqGuideText.Clear();
            _eqGuideDot.Clear();
            foreach (var s in EquilibriumContent.GuideSteps)
            {
                var row = HBox(_eqGuideBox, 9, TextAnchor.MiddleLeft, "Step");
                _eqGuideDot.Add(Plain(row, "Dot", CMuted, 12, 12, 6));
                var lb = Txt(row, s, 16, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
                if (_fresh) { Flex(lb.gameObject, 1); lb.lineSpacing = 6f; }
                _eqGuideText.Add(lb);
            }

            // ---- free controls
            _eqFreeBox = Card(panel, "Free Controls", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 8);
            Section(_eqFreeBox, "নিজে বদলান");
            // Both slider callbacks return early while _eqSync is set, so PanelLoad and
            // SyncFreeSliders can move the sliders without calling SetTempFree or SetPressFree.
            // The 350–550 range here is replaced in PanelLoad by one derived from the reaction.
            _eqTempVal = SliderRow(_eqFreeBox, "তাপমাত্রা", out _eqTempSlider, 350f, 550f, Hex("ff8787"),
                v => { if (_eqSync) return; SetTempFree(v); EqUI(); });
            _eqPressVal = SliderRow(_eqFreeBox, "চাপ (পিস্টন)", out _eqPressSlider, 0f, 100f, Hex("74c0fc"),
                v => { if (_eqSync) return; SetPressFree(v); EqUI(); });
            _eqCatSw = Switch(_eqFreeBox, "প্রভাবক", ToggleCat);
            // The catalyst row is the parent of the switch track; EqUI points at it in free mode
            // step 1, and it stays null if the switch or its track is missing.
            _eqCatRow = _eqCatSw != null && _eqCatSw.track != null
                ? (RectTransform)_eqCatSw.track.transform.parent
                : null;

            // The ask card has three option slots, and every pick is routed to EqPickQ.
            _eqAsk = MakeAsk(panel, "Ask Card", 3, EqPickQ);

            // ---- the stated challenge - tick off what is done
            NoteCard(panel, out _eqMsg);
            _eqChBox = Card(panel, "Challenge Card", CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 7);
            var chT = Txt(_eqChBox, "কারখানার চ্যালেঞ্জ (হেবার প্রণালী)", 16, CGold, FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) chT.lineSpacing = 0f;
            InfoText(_eqChBox, "লক্ষ্য: সাম্যাবস্থায় <b>NH<sub>3</sub> ৫০% বা বেশি</b>, আর পরিবর্তনের পর <b>৫ সেকেন্ডের মধ্যে</b> সাম্যে পৌঁছাতে হবে। তাপ, চাপ আর প্রভাবক মিলিয়ে চেষ্টা করুন।",
                16, CInk, "Body");
            // CheckRow appends to both lists, so index 0 is the yield check and index 1 the time
            // check, the same indices PanelLoad passes to SetCheck.
            _eqChDot.Clear();
            _eqChState.Clear();
            // The target yield is rounded to a whole percent before display, e.g. 49.6 is shown as
            // 50.
            CheckRow(_eqChBox, "NH<sub>3</sub> " + EquilibriumContent.Bn(Mathf.RoundToInt(challengeYield))
                               + "% বা বেশি");
            CheckRow(_eqChBox, EquilibriumContent.Bn(challengeSeconds, "0.#") + " সেকেন্ডের মধ্যে সাম্য");

            // ---- the lab bench - change one thing, then ask what happens
            Pause(panel);
            // Each guided button passes a change key to PickChange; StepPill maps the same keys
            // back to these buttons.
            _bHeat = ActionButton("তাপ বাড়ান", () => PickChange("heat"));
            _bCool = ActionButton("তাপ কমান", () => PickChange("cool"));
            _bPress = ActionButton("চাপ বাড়ান", () => PickChange("press"));
            _bRel = ActionButton("চাপ কমান", () => PickChange("rel"));
            _bAddA = ActionButton("+ বিক্রিয়ক", () => PickChange("addA"));
            _bAddC = ActionButton("+ উৎপাদ", () => PickChange("addC"));
            // The free-mode add buttons call FreeAdd directly, true for a reactant and false for
            // the product, then refresh with EqUI.
            _fAddA = ActionButton("+ বিক্রিয়ক", () => { FreeAdd(true); EqUI(); });
            _fAddC = ActionButton("+ উৎপাদ", () => { FreeAdd(false); EqUI(); });
            _fReset = ActionButton("আবার শুরু", () => LoadRx(_rxI));
            // Slot 0 of _ctrlRoots holds this panel's root; BuildEqInfo fills slot 0 of _panes the
            // same way.
            _ctrlRoots[0] = panel.gameObject;
        }

        /// <summary>
        /// Adds one checklist row and appends its dot and state label to _eqChDot and _eqChState;
        /// the row starts muted with the pending word.
        /// </summary>
        void CheckRow(Transform parent, string text)
        {
            var row = HBox(parent, 9, TextAnchor.MiddleLeft, "Check");
            _eqChDot.Add(Plain(row, "Dot", CMuted, 14, 14, 7));
            var lb = Txt(row, text, 16, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
            if (_fresh) Flex(lb.gameObject, 1);
            var st = Txt(row, "বাকি", 14, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) st.textWrappingMode = TextWrappingModes.NoWrap;
            _eqChState.Add(st);
        }

        /// <summary>
        /// Colours the dot and label of check i green when ok and muted otherwise. The dot and the
        /// label are bounds-checked separately, so an index past either list is ignored for that
        /// part.
        /// </summary>
        void SetCheck(int i, bool ok)
        {
            if (i < _eqChDot.Count && _eqChDot[i] != null) _eqChDot[i].color = ok ? CGood : CMuted;
            if (i >= _eqChState.Count || _eqChState[i] == null) return;
            SetText(_eqChState[i], ok ? "হয়েছে" : "বাকি");
            _eqChState[i].color = ok ? CGood : CMuted;
        }

        // ------------------------------------------------------------- panel 2
        void BuildEqInfo(Transform content)
        {
            var page = VBox(content, 12, "Le Chatelier Info");
            InfoHeader(page, "৭.৫.১ · রাসায়নিক সাম্যাবস্থা", EquilibriumContent.PartTags[0],
                "লা-শাতেলিয়ারের নীতি");

            var intro = InfoBlock(page, "Intro");
            InfoText(intro, "বন্ধ পাত্রে উভমুখী বিক্রিয়া চলছে। আগে দেখুন সাম্যাবস্থা কীভাবে আসে, তারপর তাপ, চাপ আর ঘনমাত্রা বদলে দেখুন সাম্য কোন দিকে সরে।",
                16, CMuted, "Lead");
            InfoText(intro, "<b>সাম্যাবস্থায়</b> সম্মুখ আর পশ্চাৎ বিক্রিয়ার হার সমান, তাই মনে হয় বিক্রিয়া থেমে গেছে, আসলে দুই দিকেই চলছে। <b>লা-শাতেলিয়ারের নীতি:</b> সাম্যাবস্থায় তাপ, চাপ বা ঘনমাত্রা বদলালে সাম্য এমন দিকে সরে, যাতে সেই পরিবর্তনের ফল <b>প্রশমিত</b> হয়।",
                18, CInk, "Body");
            _eqEqLine = Big(intro, "", 21, CLabel, "Equation");

            // the rates visualised as forces - who is winning right now
            var tug = Block(page, "Tug of War", "দড়ি টানাটানি: এখন কোন দিক জিতছে?");
            var trow = HBox(tug, 8, TextAnchor.MiddleCenter, "Tug Row");
            var backward = Txt(trow, "← পশ্চাৎ", 14, Hex("4dabf7"), FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Backward");
            if (_fresh) backward.textWrappingMode = TextWrappingModes.NoWrap;
            // The bar is created with zero width and stretched by Flex; the two fills and the
            // centre line are its children.
            var bar = Plain(trow, "Tug Bar", new Color(1, 1, 1, 0.12f), 0f, 18, 9);
            if (_fresh) Flex(bar.gameObject, 1);
            _eqTugB = TugFill(bar.transform, "Backward Fill", Hex("4dabf7"));
            _eqTugF = TugFill(bar.transform, "Forward Fill", Hex("f06aa8"));
            // the centre line - the moment the two are equal
            var centerLine = UiRect("Center Line", bar.transform, true);
            var centerImg = Get<Image>(centerLine.gameObject);
            if (_fresh)
            {
                centerLine.anchorMin = new Vector2(0.5f, 0f);
                centerLine.anchorMax = new Vector2(0.5f, 1f);
                centerLine.pivot = new Vector2(0.5f, 0.5f);
                // The x anchors are equal and the y anchors span the bar, so this gives a width of
                // 2 and a height of the bar plus 6, reaching 3 above and 3 below.
                centerLine.sizeDelta = new Vector2(2f, 6f);
                centerLine.anchoredPosition = Vector2.zero;
                centerImg.color = CInk;
                centerImg.raycastTarget = false;
            }
            var forward = Txt(trow, "সম্মুখ →", 14, Hex("f06aa8"), FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "Forward");
            if (_fresh) forward.textWrappingMode = TextWrappingModes.NoWrap;
            _eqTugText = Txt(tug, "", 16, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "State");

            // the golden atom card - where one tracked atom sits right now
            _eqTagCard = Card(tug, "Golden N", Hex("3d3000"), 10, new RectOffset(10, 10, 6, 8), 4);
            _eqTagText = InfoText(_eqTagCard, "", 15f, Hex("ffe066"), "Text");

            _eqYield = MakeMeter(tug, "উৎপাদের অংশ", Hex("51cf66"));
            // the meter's label, renamed per reaction
            Transform colYield = _eqYield.fill != null
                ? _eqYield.fill.parent.parent.Find("Label") : null;
            _eqYieldLabel = colYield != null ? colYield.GetComponent<TextMeshProUGUI>() : null;

            // ---- graphs
            var graphs = Block(page, "Graphs", "বিক্রিয়ার হার");
            Txt(graphs, "<color=#F06AA8>●</color> সম্মুখ (→)    <color=#4DABF7>●</color> পশ্চাৎ (←)", 15, CInk, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Legend");
            _eqRate = MakeGraph(graphs, "Rate Graph", 140);

            SectionHeader(graphs, "ঘনমাত্রা", "");
            var conLegend = Flow(graphs, 12, 4, "Legend");
            _eqConcLegend.Clear();
            // Only three legend items are built. PanelLoad hides the ones past the species count,
            // and DrawGraphs fills at most min(3, species) entries.
            for (int i = 0; i < 3; i++)
                _eqConcLegend.Add(Txt(conLegend, "", 15, CInk, FontStyles.Bold,
                    TextAlignmentOptions.MidlineLeft, "Legend Item"));
            _eqConc = MakeGraph(graphs, "Concentration Graph", 140);
            Txt(graphs, "সময় →   ·   কমলা দাগ = যেখানে পরিবর্তন করা হলো", 14, CMuted, FontStyles.Normal,
                TextAlignmentOptions.Center, "Axis");

            // ---- lab notebook
            _eqBookBox = Block(page, "Lab Notebook", "আপনার পরীক্ষার খাতা");
            GridRow(_eqBookBox, new[] { "পরিবর্তন", "সাম্য সরল", "কেন" }, true, out _);
            _eqBook.Clear();
            _eqBookGo.Clear();
            // Eight notebook rows are built; DrawBook shows the latest eight log entries in them.
            for (int i = 0; i < 8; i++)
            {
                List<TextMeshProUGUI> row;
                GridRow(_eqBookBox, new[] { "", "", "" }, false, out row);
                _eqBook.Add(row);
                // A row's GameObject is the parent of its first cell, and DrawBook toggles it to
                // hide unused rows.
                _eqBookGo.Add(row[0].transform.parent.gameObject);
            }
            _eqBookEmpty = InfoText(_eqBookBox, "নিচের বোতাম দিয়ে পরীক্ষা করুন, ফল এখানে জমা হবে।", 15, CMuted, "Empty");

            // ---- closing cards
            var rules = Block(page, "Rules", "মনে রাখুন");
            PointCards(rules, EquilibriumContent.Rules);
            ExampleCards(page, EquilibriumContent.Examples);
            _panes[0] = page.gameObject;
        }

        /// <summary>
        /// Creates a fill anchored at the bar's horizontal centre with zero offsets, so it starts
        /// with no width; PanelTick then widens it by moving one anchor.
        /// </summary>
        RectTransform TugFill(Transform bar, string objName, Color c)
        {
            var rt = UiRect(objName, bar, true);
            var img = Get<Image>(rt.gameObject);
            if (_fresh)
            {
                rt.anchorMin = new Vector2(0.5f, 0f);
                rt.anchorMax = new Vector2(0.5f, 1f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.offsetMin = rt.offsetMax = Vector2.zero;
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 3.5555556f;
                img.color = c;
                img.raycastTarget = false;
            }
            return rt;
        }

        // ---------------------------------------------------------------- reset
        void PanelLoad()
        {
            MarkModes(_eqModes, _eqMode);
            MarkChoice(_eqRxPills, _rxI);
            // The add labels use the first species label and ProdLab, and the guided and free
            // buttons get the same text.
            var addA = "+ " + _rx.lab[0] + " দিন";
            var addC = "+ " + ProdLab + " দিন";
            SetPillText(_bAddA, addA);
            SetPillText(_bAddC, addC);
            SetPillText(_fAddA, addA);
            SetPillText(_fAddC, addC);
            SetText(_eqEqLine, _rx.f);
            if (_eqYieldLabel != null) SetText(_eqYieldLabel, ProdLab + "-এর অংশ");

            // The guard stays on while the range and values change, because changing minValue or
            // maxValue can clamp the current value and raise the slider's change event.
            _eqSync = true;
            if (_eqTempSlider != null)
            {
                // The range is two steps of Ts on either side of Tb, e.g. Tb 450 and Ts 50 give
                // 350 to 550.
                _eqTempSlider.minValue = _rx.Tb - 2 * _rx.Ts;
                _eqTempSlider.maxValue = _rx.Tb + 2 * _rx.Ts;
                _eqTempSlider.SetValueWithoutNotify(_T);
            }
            if (_eqPressSlider != null) _eqPressSlider.SetValueWithoutNotify(_pVal);
            _eqSync = false;
            SetSwitch(_eqCatSw, _cat);
            // Both challenge checks go back to pending on every load.
            SetCheck(0, false);
            SetCheck(1, false);

            // Mode 0 shows the guide list and notebook, mode 1 shows the free controls.
            bool guided = _eqMode == 0;
            if (_eqGuideBox != null) _eqGuideBox.gameObject.SetActive(guided);
            if (_eqBookBox != null) _eqBookBox.gameObject.SetActive(guided);
            if (_eqFreeBox != null) _eqFreeBox.gameObject.SetActive(!guided);
            // the challenge is about ammonia, so it only shows for that reaction
            if (_eqChBox != null) _eqChBox.gameObject.SetActive(!guided && _rx.k == "nh3");

            if (_eqTagCard != null) _eqTagCard.gameObject.SetActive(showGoldenAtom);

            for (int i = 0; i < _eqConcLegend.Count; i++)
                _eqConcLegend[i].gameObject.SetActive(i < _rx.sp.Length);
            HideResult();
            ResultTo3D("", 0);

            // FirstAsk shows the prediction question again, with any answer already stored for
            // this reaction and mode.
            FirstAsk();
            Note(_eqMsg, _rx.haze
                ? "NO<sub>2</sub> বাদামি গ্যাস, N<sub>2</sub>O<sub>4</sub> বর্ণহীন। পাত্রের রং দেখেই বোঝা যায় সাম্য কোন দিকে!"
                : "শুরুতে শুধু বিক্রিয়ক। দেখুন দুই দিকের হার কীভাবে বদলায়।", 0);
            DrawBook();
            // The visuals are painted once with the current rates and yield, with eqNow false, so
            // the panel is filled in before the next tick.
            float rf, rb;
            Rates(out rf, out rb);
            PanelTick(rf, rb, false, YieldPct());
            EqUI();
        }

        /// <summary>
        /// Pushes _T and _pVal back into the sliders under the guard, then updates the readouts;
        /// the pressure text uses Pressure() rather than the raw slider value.
        /// </summary>
        void SyncFreeSliders()
        {
            _eqSync = true;
            if (_eqPressSlider != null) _eqPressSlider.SetValueWithoutNotify(_pVal);
            if (_eqTempSlider != null) _eqTempSlider.SetValueWithoutNotify(_T);
            _eqSync = false;
            SetText(_eqTempVal, TText(_T));
            SetText(_eqPressVal, PText(Pressure()));
        }

        // -------------------------------------------------------------- verbs
        string Reactants()
        {
            // Reactants are the species with a negative coefficient in nu, e.g. nu {-1, -3, 2}
            // picks the first two labels, which are joined with the Bengali word for "and".
            var parts = new List<string>();
            for (int i = 0; i < _rx.nu.Length; i++)
                if (_rx.nu[i] < 0) parts.Add(_rx.lab[i]);
            return string.Join(" আর ", parts);
        }

        void FirstAsk()
        {
            // The key joins the reaction key and the mode number, so each reaction and mode pair
            // keeps its own first prediction, e.g. "nh3" in mode 1 gives "nh31".
            var key = _rx.k + _eqMode;
            int prev;
            // -1 means nothing has been picked yet for this key.
            int picked = _eqFirst.TryGetValue(key, out prev) ? prev : -1;
            // In both modes option 1 is the correct one, which is the value EqPickQ compares
            // against.
            if (_eqMode == 0)
                ShowAsk(_eqAsk, "আগে অনুমান করুন",
                    Reactants() + " বন্ধ পাত্রে রাখলে অনেকক্ষণ পর কী হবে?",
                    new[] { "বিক্রিয়া থেমে যাবে",
                            "দুই দিকের হার সমান হবে, বিক্রিয়া চলতেই থাকবে", "সব " + ProdLab + " হয়ে যাবে" },
                    1, picked);
            else
                ShowAsk(_eqAsk, "আগে অনুমান করুন",
                    "প্রভাবক চালু করলে সাম্যাবস্থায় " + ProdLab + "-এর পরিমাণ কী হবে?", new[]
                        { "বাড়বে", "একই থাকবে, শুধু দ্রুত সাম্যে পৌঁছাবে",
                          "কমবে" }, 1, picked);
        }

        // ask which way the chosen change moves the balance
        void ChangeAsk(int picked)
        {
            // Without a pending change nothing is shown; the correct option comes from Expected
            // for that change.
            if (_askD == null) return;
            ShowAsk(_eqAsk, "আগে অনুমান করুন",
                "<b>" + DLab(_askD) + "</b> সাম্য কোন দিকে সরবে?",
                new[] { "ডানে (" + ProdLab + " বাড়বে)", "বামে (বিক্রিয়ক বাড়বে)",
                        "সরবে না" }, Expected(_askD), picked);
        }

        /// <summary>
        /// While a change question is pending, the answer goes to AnswerChange only if no watch is
        /// running. Otherwise the first prediction is stored once per reaction and mode, and any
        /// later pick for that key is ignored.
        /// </summary>
        void EqPickQ(int i)
        {
            if (_askD != null)
            {
                if (_watch == null) AnswerChange(i);
                return;
            }
            var key = _rx.k + _eqMode;
            if (_eqFirst.ContainsKey(key)) return;
            _eqFirst[key] = i;
            FirstAsk();
            // Option 1 is the correct answer for both first questions, so it alone earns the
            // "right guess" note and tone 1.
            var ok = i == 1;
            Note(_eqMsg, (ok ? "<b>ঠিক অনুমান!</b> " : "<b>দেখা যাক!</b> ")
                         + (_eqMode == 0 ? "দড়ি টানাটানি আর লেখচিত্র দেখুন।"
                                         : "\"প্রভাবক\" চালু করে দেখুন।"), ok ? 1 : 0);
            EqUI();
        }

        /// <summary>
        /// Collects up to n option buttons from the ask, skipping any with a null button; a null
        /// ask gives an empty array.
        /// </summary>
        static RectTransform[] AskTargets(Ask a, int n)
        {
            var r = new List<RectTransform>();
            if (a != null)
                for (int i = 0; i < n && i < a.opts.Count; i++)
                    if (a.opts[i].button != null) r.Add((RectTransform)a.opts[i].button.transform);
            return r.ToArray();
        }

        // ------------------------------------------------------------ tutorial
        Pill StepPill(string d)
        {
            // Maps a change key back to its guided button; an unknown key gives null.
            switch (d)
            {
                case "heat": return _bHeat;
                case "cool": return _bCool;
                case "press": return _bPress;
                case "rel": return _bRel;
                case "addA": return _bAddA;
                case "addC": return _bAddC;
            }
            return null;
        }

        void EqUI()
        {
            var key = _rx.k + _eqMode;
            bool asked = _eqFirst.ContainsKey(key);
            if (_eqMode == 0)
            {
                ShowActions(_bHeat, _bCool, _bPress, _bRel, _bAddA, _bAddC);
                // Every guided button is switched off here, and only the one for the pending
                // change is lit again at the end of this branch.
                foreach (var p in new[] { _bHeat, _bCool, _bPress, _bRel, _bAddA, _bAddC })
                    SetPillOn(p, false);

                // k is the first guide step not yet in _eqGDone, e.g. with the first two done k is
                // 2; when all are done k equals the step count and no row is current.
                int k = 0;
                while (k < EquilibriumContent.GuideSteps.Length && _eqGDone.Contains(EquilibriumContent.GuideSteps[k])) k++;
                for (int i = 0; i < _eqGuideText.Count; i++)
                {
                    bool done = _eqGDone.Contains(EquilibriumContent.GuideSteps[i]);
                    bool cur = i == k;
                    // The current step is white and bold, finished steps are faded green, and the
                    // rest are muted.
                    _eqGuideText[i].color = cur ? Color.white : done ? Fade(CGood, 0.9f) : CMuted;
                    _eqGuideText[i].fontStyle = cur ? FontStyles.Bold : FontStyles.Normal;
                    if (i < _eqGuideDot.Count)
                        _eqGuideDot[i].color = done ? CGood : cur ? CGold : Hex("343a66");
                }
                Guide(EquilibriumContent.GuideSteps, k);

                // Pointer priority: a pending change question, then an unanswered first
                // prediction, then nothing while a watch runs or before equilibrium is reached,
                // then the buttons for step k, and at step 4 the second mode tab.
                if (_askD != null && _watch == null) PointPanel(AskTargets(_eqAsk, 3));
                else if (!asked) PointPanel(AskTargets(_eqAsk, 3));
                else if (_watch != null || !_eqReached) PointAll(null, null);
                else if (k == 1) Point(_bHeat, _bCool);
                else if (k == 2) Point(_bPress, _bRel);
                else if (k == 3) Point(_bAddA, _bAddC);
                else if (k == 4 && _eqModes != null && _eqModes.Count > 1)
                    PointPanel((RectTransform)_eqModes[1].button.transform);
                else PointAll(null, null);

                if (_askD != null) SetPillOn(StepPill(_askD), true);
            }
            else
            {
                ShowActions(_fAddA, _fAddC, _fReset);
                SetSwitch(_eqCatSw, _cat);
                // Free-mode step is 0 until the first prediction is made, 1 while the catalyst is
                // off and no change marks exist, and 2 after that.
                int k = !asked ? 0 : (!_cat && _eqMarks.Count == 0 ? 1 : 2);
                Guide(FreeSteps, k);
                if (!asked) PointPanel(AskTargets(_eqAsk, 3));
                else if (k == 1 && _eqCatRow != null) PointPanel(_eqCatRow);
                else PointAll(null, null);
                SyncFreeSliders();
            }
            UpdateBadge();
        }

        /// <summary>
        /// Badge text: the mode name, then the formatted temperature and pressure.
        /// </summary>
        string EqBadge() =>
            (_eqMode == 0 ? "ধাপে ধাপে" : "নিজে চালান")
            + " · " + TText(_T) + " · " + PText(Pressure());

        /// <summary>
        /// The small constant in tot keeps the division defined when both rates are zero, which
        /// then leaves both halves with zero width.
        /// </summary>
        void PanelTick(float rf, float rb, bool eqNow, float y)
        {
            float tot = rf + rb + 1e-9f;
            // equal rates are a centred bar, not a missing one - each half's length
            // is its share of the whole, and the centre line carries the meaning
            float bh = rf / tot * 0.5f, fh = rb / tot * 0.5f;
            // For example rf 3 and rb 1 give bh 0.375 and fh 0.125, so the forward fill spans 0.5
            // to 0.875 and the backward fill 0.375 to 0.5; equal rates give 0.25 on each side.
            if (_eqTugF != null)
            {
                _eqTugF.anchorMin = new Vector2(0.5f, 0f);
                _eqTugF.anchorMax = new Vector2(0.5f + bh, 1f);
                _eqTugF.offsetMin = _eqTugF.offsetMax = Vector2.zero;
            }
            if (_eqTugB != null)
            {
                _eqTugB.anchorMin = new Vector2(0.5f - fh, 0f);
                _eqTugB.anchorMax = new Vector2(0.5f, 1f);
                _eqTugB.offsetMin = _eqTugB.offsetMax = Vector2.zero;
            }
            // eqNow takes priority. Otherwise the forward message needs rf strictly greater than
            // rb, so equal rates without eqNow show the backward message.
            SetText(_eqTugText, eqNow ? "<color=#5FD394><b>সমান টান: সাম্যাবস্থা</b></color>"
                : rf > rb ? "<color=#F06AA8><b>সম্মুখ জিতছে → " + ProdLab + " বাড়ছে</b></color>"
                          : "<color=#4DABF7><b>← পশ্চাৎ জিতছে, বিক্রিয়ক বাড়ছে</b></color>");

            // where the golden atom sits now and how often it has switched sides
            int tagI = _tagWhere != null ? Array.IndexOf(_rx.sp, _tagWhere) : -1;
            var tagName = tagI >= 0 ? _rx.lab[tagI] : "";
            SetText(_eqTagText, "সোনালি N এখন আছে <b>" + tagName + "</b>-এ · দল বদলেছে <b>"
                + EquilibriumContent.Bn(_tagSw) + "</b> বার"
                + (_eqReached ? " (সাম্যাবস্থায় " + EquilibriumContent.Bn(_tagSwEq) + " বার)" : ""));
            // y is a percent, so the meter gets y/100 as its fill, and the text shows y rounded.
            SetMeter(_eqYield, y / 100f, EquilibriumContent.Bn(Mathf.RoundToInt(y)) + "%");
            DrawGraphs();
            // In free mode the readouts are refreshed every tick, so they match the current
            // temperature and pressure.
            if (_eqMode == 1)
            {
                SetText(_eqTempVal, TText(_T));
                SetText(_eqPressVal, PText(Pressure()));
            }
            UpdateBadge();
        }

        void DrawGraphs()
        {
            if (_eqRate != null)
            {
                // the axis floors at 0.3 so a quiet chamber stays readable
                float mx = 0.3f;
                foreach (var s in _eqHist) mx = Mathf.Max(mx, Mathf.Max(s.rf, s.rb));
                mx *= 1.1f;
                Plot(_eqRate, new[] { Hex("f06aa8"), Hex("4dabf7") }, 2,
                    (s, j) => j == 0 ? s.rf : s.rb, mx);
            }
            if (_eqConc == null) return;
            // The concentration axis uses the largest amount in the history, with a floor of 1,
            // plus 10% headroom.
            float mx2 = 1f;
            foreach (var s in _eqHist)
                foreach (var v in s.n) mx2 = Mathf.Max(mx2, v);
            mx2 *= 1.1f;
            var cols = new Color[_rx.sp.Length];
            for (int i = 0; i < cols.Length; i++) cols[i] = Hex(_rx.col[i]);
            // A sample with fewer amounts than species plots 0 for the missing ones.
            Plot(_eqConc, cols, _rx.sp.Length, (s, j) => j < s.n.Length ? s.n[j] : 0f, mx2);

            // the legend names each species with its current amount
            for (int i = 0; i < _eqConcLegend.Count && i < _rx.sp.Length; i++)
                SetText(_eqConcLegend[i], "<color=#" + _rx.col[i] + ">●</color> " + _rx.lab[i] + " "
                                          + EquilibriumContent.Bn(_n[i], "0.0"));
        }

        // the orange verticals mark where a change was made
        void Plot(EquilibriumGraph g, Color[] cols, int count, Func<Sample, int, float> val, float max)
        {
            // The series list is rebuilt on every call: first the change marks, then one curve per
            // series.
            g.series.Clear();
            foreach (int m in _eqMarks)
            {
                // A mark past the end of the recorded history is skipped.
                if (m >= _eqHist.Count) continue;
                var v = new EquilibriumGraph.Series { color = Hex("ffa94d", 0.75f), width = 1.5f };
                // x is the sample index divided by 119, so index 119 lands on the right edge.
                v.points.Add(new Vector2(m / 119f, 0f));
                v.points.Add(new Vector2(m / 119f, 1f));
                g.series.Add(v);
            }
            for (int j = 0; j < count; j++)
            {
                var s = new EquilibriumGraph.Series { color = cols[j], width = 2.6f };
                for (int i = 0; i < _eqHist.Count; i++)
                    s.points.Add(new Vector2(i / 119f,
                        Mathf.Clamp01(val(_eqHist[i], j) / Mathf.Max(1e-4f, max))));
                g.series.Add(s);
            }
            // a negative position hides the moving dot
            g.dot = new Vector2(-1, -1);
            g.Refresh();
        }

        void DrawBook()
        {
            // s0 is the first log entry to show, e.g. 11 entries give s0 = 3, so rows 0 to 7 show
            // entries 3 to 10.
            int s0 = Mathf.Max(0, _eqLog.Count - 8);
            for (int r = 0; r < _eqBook.Count; r++)
            {
                int i = s0 + r;
                bool on = i < _eqLog.Count;
                if (r < _eqBookGo.Count && _eqBookGo[r] != null) _eqBookGo[r].SetActive(on);
                // Rows past the end of the log are hidden and left unfilled.
                if (!on) continue;
                for (int c = 0; c < 3 && c < _eqBook[r].Count; c++)
                    SetText(_eqBook[r][c], _eqLog[i][c]);
            }
            // The empty hint shows only while the log has no entries.
            if (_eqBookEmpty != null) _eqBookEmpty.gameObject.SetActive(_eqLog.Count == 0);
        }

        /// <summary>
        /// Shorthand that builds an Nd from a string and any number of child Nd values.
        /// </summary>
        static Nd N(string e, params Nd[] ch) { return new Nd(e, ch); }
    }
}
