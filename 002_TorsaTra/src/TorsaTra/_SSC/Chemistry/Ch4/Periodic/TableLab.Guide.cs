/*
 * Builds the groups section of the periodic table lab and runs its step guide. The groups control
 * panel wires action buttons to the drop, fresh-water and halogen-step handlers and to two
 * toggles. The info pane holds a halogen notebook grid and three question flows, one per group
 * mode; their checks read shared lab state such as _grState, _grPink, _grDone, _grSawBr, _grPowT
 * and _grShineT. The guide card is built with five step rows, and Guide recolors them for a step
 * list and decides whether guiding is muted. PointAll then undoes the previous highlight before
 * highlighting pills or panels and placing a floating tag, and CloseGuide sets _gClosed, which
 * Guide folds into the mute flag on later calls.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        /// <summary>
        /// Builds the controls into one vertical panel and stores it in slot 4 of _ctrlRoots, the
        /// same slot BuildGrInfo uses in _panes for the matching info pane.
        /// </summary>
        private void BuildGrControls(Transform content)
        {
            RectTransform panel = VBox(content, 10f, "Groups Panel");
            // The chosen pill index goes to GrChoose; the out value is discarded because the pills
            // are kept in _grPills.
            _grPills = Choices(panel, "কোন দল দেখবেন", GrModes, 15f, GrChoose, out _);
            // The lambda reads _grMode and _grQ at click time, so the answer goes to the flow of
            // whichever mode is current; _grQ must already be filled by BuildGrInfo when an answer
            // arrives.
            _grAsk = MakeAsk(panel, "Groups Ask", 3, k => QPick(_grQ[_grMode], k));
            NoteCard(panel, out _grMsg);
            Pause(panel);

            // Indexes 0, 1 and 2 map Li, Na and K to the same slots the alkali-metal question
            // checks read from _grState and _grPink.
            _grLi = ActionButton("Li টুকরো ফেলুন", () => GrDrop(0));
            _grNa = ActionButton("Na টুকরো ফেলুন", () => GrDrop(1));
            _grK = ActionButton("K টুকরো ফেলুন", () => GrDrop(2));
            // GrUI runs right after the water reset so buttons and readouts reflect the new state.
            _grNew = ActionButton("নতুন পানি", () =>
            {
                GrFreshWater();
                GrUI();
            });
            // The three step buttons pass column indexes 0 to 2; the halogen question checks read
            // column 0 of _grDone, which this first step sets.
            _grS1 = ActionButton("১. H<sub>2</sub>-এর সাথে বিক্রিয়া", () => GrHalStep(0));
            _grS2 = ActionButton("২. পানিতে দ্রবীভূত করুন", () => GrHalStep(1));
            _grS3 = ActionButton("৩. CaCO<sub>3</sub> যোগ করুন", () => GrHalStep(2));
            // Flips _grPower on every click; the message is shown only when turning on, but GrUI
            // refreshes in both directions.
            _grPow = ActionButton("বিদ্যুৎ চালু করুন", () =>
            {
                _grPower = !_grPower;
                if (_grPower)
                {
                    Note(_grMsg, "বিদ্যুৎ চালু! প্রতিটি নিষ্ক্রিয় গ্যাস নিজস্ব রঙে জ্বলছে: Ne-এর কমলা-লাল আলো দিয়েই \"নিয়ন সাইন\"। নলের নিচে বিন্যাস দেখুন: বাইরের স্তর পূর্ণ।", 1);
                }
                GrUI();
            });
            _grLight = ActionButton("ধাতুগুলোতে আলো ফেলুন", () =>
            {
                _grShine = !_grShine;
                if (_grShine)
                {
                    Note(_grMsg, "কপার, সিলভার আর গোল্ড চকচক করছে। এরা কম সক্রিয়, সহজে ক্ষয় হয় না: তাই প্রাচীনকালে মুদ্রা তৈরি হতো।", 1);
                }
                GrUI();
            });

            _ctrlRoots[4] = panel.gameObject;
        }

        /// <summary>
        /// Builds the explanation pane for groups, the halogen notebook and the three question
        /// flows, and registers the pane in slot 4 of _panes.
        /// </summary>
        private void BuildGrInfo(Transform content)
        {
            RectTransform info = VBox(content, 12f, "Groups Info");
            InfoHeader(info, "৪.৭ · ৪.৯ · Same group, similar properties", TableContent.PartTags[4], "একই গ্রুপের মৌল একই রকম আচরণ করে");

            RectTransform body = InfoBlock(info, "Body");
            _grBody = InfoText(body, TableContent.GrBody[0], 16f, CInk, "Body");

            _grBook = Block(info, "Notebook", "আপনার খাতা");
            // Header row (flag true) with five columns: halogen, state and colour, then three
            // result columns that start as dashes in each data row.
            GridRow(_grBook, new[] { "হ্যালোজেন", "অবস্থা ও রং", "H<sub>2</sub>-এর সাথে", "পানিতে", "CaCO<sub>3</sub>-এর সাথে" }, true, out _);
            // One row per GrHal entry; the cell lists go into _grRows in the same order, so row i
            // of the notebook belongs to halogen i.
            for (int i = 0; i < 4; i++)
            {
                List<TextMeshProUGUI> row;
                GridRow(_grBook, new[] { GrHal[i].k + "<sub>2</sub>", GrHal[i].st, "–", "–", "–" }, false, out row);
                _grRows.Add(row);
            }

            RectTransform earth = InfoBlock(info, "Earth Metals");
            InfoText(earth, "<b>মৃৎক্ষার ধাতুও একই রকম (৪.৯)</b>\nMgCO<sub>3</sub> + 2HCl → MgCl<sub>2</sub> + H<sub>2</sub>O + CO<sub>2</sub>\nCaCO<sub>3</sub> + 2HCl → CaCl<sub>2</sub> + H<sub>2</sub>O + CO<sub>2</sub>\nCa-এর হাইড্রোক্সাইড Ca(OH)<sub>2</sub> ক্ষার আর এর যৌগ মাটিতে পাওয়া যায়, তাই \"মৃৎক্ষার\"।", 15f, CInk, "Body");
            Memo(info);

            // Shared completion message passed to all three flows.
            string allDone = "এই দলের সব প্রশ্ন শেষ! বাঁয়ে অন্য দল বেছে দেখুন।";

            // Flow 0 covers the alkali metals. In each Qs, c is the index of the correct option (0
            // in every question here), how is the hint, chk is the gate and dock picks the pills
            // to point at; the lambdas read lab state each time they run, not when the flow is
            // built.
            _grQ[0] = NewFlow(_grAsk, _grMsg, allDone, GrUI, new[]
            {
                new Qs
                {
                    // dock points at the first of Li and Na whose _grState is still 0, otherwise
                    // at K; for states {3,0,0} it returns the Na button. chk passes only once all
                    // three states equal 3.
                    q = "Li, Na আর K-এর মধ্যে কোনটি পানির সাথে সবচেয়ে জোরে বিক্রিয়া করবে?",
                    o = new[] { "K (পটাশিয়াম)", "Na (সোডিয়াম)", "Li (লিথিয়াম)" },
                    c = 0,
                    how = "তিনটি টুকরোই ফেলে তুলনা করুন।",
                    chk = () => _grState[0] == 3 && _grState[1] == 3 && _grState[2] == 3,
                    dock = () => new[] { _grState[0] == 0 ? _grLi : _grState[1] == 0 ? _grNa : _grK },
                    ex = "K সবচেয়ে জোরে, বেগুনি শিখায় জ্বলে ওঠে; Na গলে বল হয়ে ছোটে; Li শান্তভাবে বুদবুদ দেয়। গ্রুপে নিচে গেলে পরমাণু বড় হয়, বাইরের ১টি ইলেকট্রন সহজে ছাড়ে, তাই সক্রিয়তা বাড়ে।"
                },
                new Qs
                {
                    q = "পানি গোলাপি হলো কেন?",
                    o = new[] { "ক্ষার (MOH) তৈরি হয়েছে", "এসিড তৈরি হয়েছে", "ধাতুর রং মিশেছে" },
                    c = 0,
                    how = "যেকোনো বিকার গোলাপি হওয়া পর্যন্ত দেখুন।",
                    chk = () => _grPink[0] > 0.5f || _grPink[1] > 0.5f || _grPink[2] > 0.5f,
                    dock = () => new[] { _grNa },
                    ex = "ফেনলফথ্যালিন ক্ষারে গোলাপি হয়। 2Na + 2H<sub>2</sub>O → 2NaOH + H<sub>2</sub>: তৈরি হলো NaOH (ক্ষার) আর হাইড্রোজেন গ্যাস (বুদবুদ)। এজন্যই নাম \"ক্ষার ধাতু\"।"
                }
            });

            // Flow 1 covers the halogens; the bromine question sets no dock, so that question
            // offers no pills to point at.
            _grQ[1] = NewFlow(_grAsk, _grMsg, allDone, GrUI, new[]
            {
                new Qs
                {
                    // The first check passes when column 0 of _grDone is set for any halogen; the
                    // third needs indexes 0 and 3, the first and last of the four GrHal rows.
                    q = "চারটি হ্যালোজেনই H<sub>2</sub>-এর সাথে কী তৈরি করে?",
                    o = new[] { "হাইড্রোজেন হ্যালাইড (HX)", "লবণ", "পানি" },
                    c = 0,
                    how = "যেকোনো হ্যালোজেন বেছে ১. চাপুন।",
                    chk = () => _grDone[0, 0] || _grDone[1, 0] || _grDone[2, 0] || _grDone[3, 0],
                    dock = () => new[] { _grS1 },
                    ex = "সবাই HX বানায়: HF, HCl, HBr, HI। কারণ সবার বাইরের স্তরে ৭টি ইলেকট্রন, ১টি ইলেকট্রন শেয়ার করে অষ্টক পূর্ণ করে।"
                },
                new Qs
                {
                    q = "সাধারণ তাপমাত্রায় কোন হ্যালোজেন তরল?",
                    o = new[] { "ব্রোমিন (Br<sub>2</sub>)", "আয়োডিন (I<sub>2</sub>)", "ফ্লোরিন (F<sub>2</sub>)" },
                    c = 0,
                    how = "গ্যাসজারগুলোতে চাপ দিয়ে দেখুন।",
                    chk = () => _grSawBr,
                    ex = "ব্রোমিন লালচে-বাদামি তরল। F<sub>2</sub> আর Cl<sub>2</sub> গ্যাস, I<sub>2</sub> কঠিন। নিচে যেতে অণু ভারী হয়, আকর্ষণ বাড়ে, তাই গ্যাস → তরল → কঠিন।"
                },
                new Qs
                {
                    q = "H<sub>2</sub>-এর সাথে বিক্রিয়ার তীব্রতা F<sub>2</sub> থেকে I<sub>2</sub>-এর দিকে কেমন হয়?",
                    o = new[] { "কমে", "বাড়ে", "একই থাকে" },
                    c = 0,
                    how = "F<sub>2</sub> আর I<sub>2</sub> দুটোরই ১. করে খাতায় তুলনা করুন।",
                    chk = () => _grDone[0, 0] && _grDone[3, 0],
                    dock = () => new[] { _grS1 },
                    ex = "কমে: F<sub>2</sub> অন্ধকারেও বিস্ফোরণ ঘটায়, I<sub>2</sub> অনেক তাপেও ধীরে। একই রকম বিক্রিয়া, কিন্তু নিচে গেলে সক্রিয়তা কমে, ক্ষার ধাতুর ঠিক উল্টো।"
                }
            });

            // Flow 2 checks read _grPowT and _grShineT and pass only above 0.9, not on the
            // _grPower and _grShine flags, so a click alone does not clear the question until that
            // value has risen.
            _grQ[2] = NewFlow(_grAsk, _grMsg, allDone, GrUI, new[]
            {
                new Qs
                {
                    q = "নিষ্ক্রিয় গ্যাস অন্য মৌলের সাথে বিক্রিয়া করে না কেন?",
                    o = new[] { "বাইরের স্তর পূর্ণ (He-এ ২, বাকিদের ৮টি)", "এরা খুব ভারী", "এরা খুব ঠান্ডা" },
                    c = 0,
                    how = "বিদ্যুৎ চালু করে নলের নিচে লেখা বিন্যাস দেখুন।",
                    chk = () => _grPowT > 0.9f,
                    dock = () => new[] { _grPow },
                    ex = "বাইরের স্তরে প্রয়োজনীয় সব ইলেকট্রন আছে, তাই ইলেকট্রন নেওয়া-দেওয়া বা শেয়ারের দরকার নেই, যৌগ গঠন করে না। বিদ্যুতে উত্তেজিত হলে নিজস্ব রঙের আলো দেয়।"
                },
                new Qs
                {
                    q = "কোন গ্রুপের তিনটি ধাতু দিয়ে প্রাচীনকালে মুদ্রা তৈরি হতো?",
                    o = new[] { "গ্রুপ ১১ (Cu, Ag, Au)", "গ্রুপ ১ (Li, Na, K)", "গ্রুপ ১৮" },
                    c = 0,
                    how = "\"ধাতুগুলোতে আলো ফেলুন\" চাপুন।",
                    chk = () => _grShineT > 0.9f,
                    dock = () => new[] { _grLight },
                    ex = "কপার, সিলভার আর গোল্ড: কম সক্রিয়, সহজে ক্ষয় হয় না, চকচকে। (গ্রুপ ১১-এর চতুর্থ মৌল Rg কৃত্রিম, মুদ্রায় ব্যবহার হয় না।)"
                }
            });

            _panes[4] = info.gameObject;
        }

        /// <summary>
        /// Hides the guide card and mutes guiding; _gClosed keeps Guide muted on later calls.
        /// </summary>
        private void CloseGuide()
        {
            _gClosed = true;
            if (_gCard)
            {
                _gCard.SetActive(false);
            }
            _gMute = true;
            // With _gMute already set, PointAll removes every current highlight, hides the tag and
            // returns without adding new targets.
            PointAll(null, null);
        }

        /// <summary>
        /// Drops the row, highlight, tag-target and halo references and the tag itself, but leaves
        /// _gDone, _gClosed and _gSteps untouched, so finished steps stay recorded.
        /// </summary>
        private void ClearGuideRefs()
        {
            _gRows.Clear();
            _gOn.Clear();
            _gTargets.Clear();
            _gTagTargets.Clear();
            _gHalos.Clear();
            _gTag = null;
        }

        private void BuildGuideCard(Transform content)
        {
            // The card is parented to _mid; the content argument is not used here.
            RectTransform card = Card(_mid, "Guide Card", Hex("141a3a", 0.96f), 12f, new RectOffset(12, 12, 10, 12), 6f);
            // Position and layout tweaks inside the _fresh blocks apply only when _fresh is true;
            // the Get calls around them run either way.
            if (_fresh)
            {
                // Anchors the card to the top-left corner with an 8-unit inset and 340 width;
                // height comes from the preferred-size fitter below.
                card.anchorMin = card.anchorMax = new Vector2(0f, 1f);
                card.pivot = new Vector2(0f, 1f);
                card.anchoredPosition = new Vector2(8f, -8f);
                card.sizeDelta = new Vector2(340f, 0f);
                Get<ContentSizeFitter>(card.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _gCard = card.gameObject;

            RectTransform head = HBox(card, 8f, TextAnchor.MiddleLeft, "Guide Head");
            _gTitle = Txt(head, "এখন কী করবেন", 17f, CGold, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh)
            {
                Flex(_gTitle.gameObject, 1f);
            }

            // Close button in the card head, 32 by 32, drawn as a faint round disc with an X on
            // top.
            RectTransform close = UiRect("Close", head, true);
            bool fresh = _fresh;
            Image closeImage = Get<Image>(close.gameObject);
            if (fresh)
            {
                LayoutElement closeLayout = Get<LayoutElement>(close.gameObject);
                closeLayout.minHeight = closeLayout.preferredHeight = 32f;
                closeLayout.minWidth = closeLayout.preferredWidth = 32f;
                closeLayout.flexibleWidth = 0f;
                closeImage.sprite = Round;
                closeImage.color = new Color(1f, 1f, 1f, 0.1f);
                // Two 16 by 2.6 bars rotated by +45 and -45 degrees cross at the centre to draw
                // the X; ignoreLayout keeps the head layout from moving them, and raycastTarget
                // false lets clicks reach the button image.
                for (int k = 0; k < 2; k++)
                {
                    RectTransform bar = UiRect(k == 0 ? "Bar A" : "Bar B", close, true);
                    Image barImage = Get<Image>(bar.gameObject);
                    bar.anchorMin = bar.anchorMax = new Vector2(0.5f, 0.5f);
                    bar.pivot = new Vector2(0.5f, 0.5f);
                    bar.sizeDelta = new Vector2(16f, 2.6f);
                    bar.anchoredPosition = Vector2.zero;
                    bar.localRotation = Quaternion.Euler(0f, 0f, k == 0 ? 45f : -45f);
                    barImage.color = CInk;
                    barImage.raycastTarget = false;
                    Get<LayoutElement>(bar.gameObject).ignoreLayout = true;
                }
            }

            Button closeButton = Get<Button>(close.gameObject);
            if (fresh)
            {
                closeButton.targetGraphic = closeImage;
                // Tint colours above 1 with a multiplier of 3 brighten the faint disc on hover;
                // navigation None keeps keyboard or gamepad selection off this button.
                ColorBlock colors = closeButton.colors;
                colors.highlightedColor = new Color(2.5f, 2.5f, 2.5f);
                colors.colorMultiplier = 3f;
                closeButton.colors = colors;
                closeButton.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            closeButton.onClick.AddListener(CloseGuide);

            // Always five rows; Guide hides the rows past the step count, so a list longer than
            // five shows only its first five steps.
            for (int i = 0; i < 5; i++)
            {
                RectTransform step = UiRect("Step", card, true);
                bool freshStep = _fresh;
                Image stepBg = Get<Image>(step.gameObject);
                if (freshStep)
                {
                    stepBg.sprite = Round;
                    stepBg.type = Image.Type.Sliced;
                    stepBg.pixelsPerUnitMultiplier = 3.5555556f;
                    stepBg.raycastTarget = false;
                    HorizontalLayoutGroup stepLayout = Get<HorizontalLayoutGroup>(step.gameObject);
                    stepLayout.padding = new RectOffset(8, 8, 6, 6);
                    stepLayout.spacing = 10f;
                    stepLayout.childAlignment = TextAnchor.MiddleLeft;
                    stepLayout.childControlWidth = stepLayout.childControlHeight = true;
                    stepLayout.childForceExpandWidth = stepLayout.childForceExpandHeight = false;
                }

                // Each row gets a round badge with its Bengali number (1 to 5) and a flexible text
                // cell that Guide fills later.
                Image badge = Plain(step, "Number", CMuted, 28f, 28f, 14f);
                TextMeshProUGUI num = Txt(badge.transform, TableContent.Bn(i + 1), 15f, Hex("0b0f22", 1f), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (_fresh)
                {
                    // The number fills the badge and ignores layout, so the badge keeps its fixed
                    // 28 by 28 size.
                    Stretch(num.rectTransform, 0f, 0f, 0f, 0f);
                    num.textWrappingMode = TextWrappingModes.NoWrap;
                    Get<LayoutElement>(num.gameObject).ignoreLayout = true;
                }

                TextMeshProUGUI text = Txt(step, "", 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
                if (_fresh)
                {
                    Flex(text.gameObject, 1f);
                    text.lineSpacing = 6f;
                }

                _gRows.Add(new GuideRow { go = step.gameObject, bg = stepBg, badge = badge, num = num, text = text });
            }

            // The tag hangs off _uiRoot, not the card, so it can sit over any target; its
            // bottom-centre pivot and anchor let it be placed just above a target. It stays hidden
            // until PointAll shows it.
            _gTag = UiRect("Guide Tag", _uiRoot, false);
            Image tagBg = Get<Image>(_gTag.gameObject);
            tagBg.sprite = Round;
            tagBg.type = Image.Type.Sliced;
            tagBg.pixelsPerUnitMultiplier = 2.2857144f;
            tagBg.color = CGold;
            tagBg.raycastTarget = false;
            _gTag.pivot = new Vector2(0.5f, 0f);
            _gTag.anchorMin = _gTag.anchorMax = new Vector2(0.5f, 0f);

            HorizontalLayoutGroup tagLayout = Get<HorizontalLayoutGroup>(_gTag.gameObject);
            tagLayout.padding = new RectOffset(12, 12, 2, 4);
            tagLayout.childControlWidth = tagLayout.childControlHeight = true;
            tagLayout.childForceExpandWidth = tagLayout.childForceExpandHeight = false;
            tagLayout.childAlignment = TextAnchor.MiddleCenter;
            // This later assignment wins: the layout does not drive child height, so the 30 height
            // set on the text below stays.
            tagLayout.childControlHeight = false;

            // Width follows the text's preferred width; height is left unconstrained so the fixed
            // 30 height holds.
            ContentSizeFitter tagFitter = Get<ContentSizeFitter>(_gTag.gameObject);
            tagFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            tagFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);

            _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00", 1f), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
            _gTagText.lineSpacing = 0f;
            _gTagText.margin = Vector4.zero;
            _gTagText.alignment = TextAlignmentOptions.Midline;
            _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);
            _gTag.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows a step list with step cur highlighted. _gDone keeps finished steps by their text
        /// across calls, so a step done in one list also counts as done in another list with the
        /// same wording.
        /// </summary>
        private void Guide(string[] steps, int cur = 0)
        {
            // A null list is treated as empty, which makes allDone true and mutes the guide.
            _gSteps = steps ?? new string[0];
            _gCur = cur;
            // Every step before cur is recorded as done.
            for (int i = 0; i < cur && i < _gSteps.Length; i++)
            {
                _gDone.Add(_gSteps[i]);
            }

            bool allDone = true;
            foreach (string step in _gSteps)
            {
                allDone &= _gDone.Contains(step);
            }

            // The order of the tests keeps the index in range: when cur is past the end, the
            // _gSteps[cur] lookup is never reached.
            _gMute = _gClosed || allDone || cur >= _gSteps.Length || _gDone.Contains(_gSteps[cur]);
            if (_gCard)
            {
                _gCard.SetActive(false);
            }
            // The last step is marked done after the mute decision, so this call still guides it.
            // With three steps and cur 2, a later Guide call with the same list finds every step
            // done and mutes.
            if (cur == _gSteps.Length - 1)
            {
                _gDone.Add(_gSteps[cur]);
            }

            // Rows past the list are hidden; the rest are styled as done (before cur), current or
            // still to come.
            for (int i = 0; i < _gRows.Count; i++)
            {
                GuideRow row = _gRows[i];
                bool visible = i < _gSteps.Length;
                row.go.SetActive(visible);
                if (!visible)
                {
                    continue;
                }

                SetText(row.text, _gSteps[i]);
                bool done = i < cur;
                bool current = i == cur;
                // Current row gets a solid purple background, done rows a near-invisible white at
                // 0.03 alpha, and future rows none.
                row.bg.color = current ? Hex("2e2463", 1f) : new Color(1f, 1f, 1f, done ? 0.03f : 0f);
                row.badge.color = done ? CGood : current ? CGold : Hex("343a66", 1f);
                row.num.color = done || current ? Hex("0b0f22", 1f) : CMuted;
                row.text.color = current ? Color.white : done ? Fade(CGood, 0.9f) : CMuted;
                row.text.fontStyle = current ? FontStyles.Bold : FontStyles.Normal;
            }

            // Title shows progress in Bengali digits; cur 1 of 3 steps reads ধাপ ২/৩, and any cur
            // at or past the end shows the all-done line.
            if (_gTitle)
            {
                SetText(_gTitle, cur >= _gSteps.Length
                    ? "সব ধাপ শেষ! আবার করে দেখতে পারেন"
                    : "এখন কী করবেন · ধাপ " + TableContent.Bn(Mathf.Min(cur + 1, _gSteps.Length)) + "/" + TableContent.Bn(_gSteps.Length));
            }
        }

        /// <summary>
        /// Points at pills only and clears any panel targets.
        /// </summary>
        private void Point(params Pill[] dock)
        {
            PointAll(dock, null);
        }

        /// <summary>
        /// Points at panels only and clears any pill highlights.
        /// </summary>
        private void PointPanel(params RectTransform[] panel)
        {
            PointAll(null, panel);
        }

        /// <summary>
        /// Replaces the current highlight set with the given pills and panels and places the tag.
        /// Each call first undoes the previous set, so targets never pile up across calls.
        /// </summary>
        private void PointAll(Pill[] dock = null, params RectTransform[] panel)
        {
            // Scaling or activating UI during a canvas rebuild would queue new rebuilds inside the
            // running loop, so the request is kept in the pending fields and nothing changes now.
            if (CanvasUpdateRegistry.IsRebuildingLayout() || CanvasUpdateRegistry.IsRebuildingGraphics())
            {
                _gPending = true;
                _gPendDock = dock;
                _gPendPanel = panel;
                return;
            }
            _gPending = false;

            // Undo pass: switches off previously lit pills and resets their scale before the lists
            // are cleared.
            foreach (Pill pill in _gOn)
            {
                if (pill != null && pill.button)
                {
                    SetPillOn(pill, false);
                    pill.button.transform.localScale = Vector3.one;
                }
            }
            _gOn.Clear();

            foreach (RectTransform target in _gTargets)
            {
                if (!target)
                {
                    continue;
                }
                target.localScale = Vector3.one;
                Image halo;
                if (_gHalos.TryGetValue(target, out halo) && halo)
                {
                    halo.gameObject.SetActive(false);
                }
                // Turning overrideSorting off returns the target to its parent canvas's draw
                // order.
                Canvas canvas = target.GetComponent<Canvas>();
                if (canvas)
                {
                    canvas.overrideSorting = false;
                }
            }
            _gTargets.Clear();

            // Muted guiding stops after the cleanup, so nothing new is lit and the tag stays
            // hidden.
            if (_gMute)
            {
                if (_gTag)
                {
                    _gTag.gameObject.SetActive(false);
                }
                return;
            }

            if (dock != null)
            {
                foreach (Pill pill in dock)
                {
                    // activeSelf skips buttons that are switched off themselves; a button under an
                    // inactive parent still passes this test.
                    if (pill != null && pill.button && pill.button.gameObject.activeSelf)
                    {
                        SetPillOn(pill, true);
                        _gOn.Add(pill);
                        AddTarget((RectTransform)pill.button.transform);
                    }
                }
            }

            if (panel != null)
            {
                foreach (RectTransform rect in panel)
                {
                    if (rect)
                    {
                        AddTarget(rect);
                    }
                }
            }

            if (!_gTag)
            {
                return;
            }

            // Targets inside a ScrollRect get no tag; GetComponentInParent also checks the
            // target's own object.
            _gTagTargets.Clear();
            foreach (RectTransform target in _gTargets)
            {
                if (target && !target.GetComponentInParent<ScrollRect>())
                {
                    _gTagTargets.Add(target);
                }
            }

            // The tag shows only in play mode and only when at least one target lies outside a
            // ScrollRect.
            _gTag.gameObject.SetActive(_gTagTargets.Count > 0 && Application.isPlaying);
            _gTag.SetAsLastSibling();
            // An override canvas with sorting order canvasSortingOrder + 41 draws the tag above
            // the other canvases; SetAsLastSibling alone only orders it among its siblings.
            if (Application.isPlaying)
            {
                Canvas tagCanvas = _gTag.GetComponent<Canvas>();
                if (!tagCanvas)
                {
                    tagCanvas = _gTag.gameObject.AddComponent<Canvas>();
                }
                tagCanvas.overrideSorting = true;
                tagCanvas.sortingOrder = canvasSortingOrder + 41;
            }

            if (_gTagText)
            {
                // The plural label counts every target, including those inside a ScrollRect that
                // get no tag.
                SetText(_gTagText, _gTargets.Count > 1 ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
            }
        }
    }
}
