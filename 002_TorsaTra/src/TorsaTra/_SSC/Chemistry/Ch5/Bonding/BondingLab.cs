/*
 * Provides the UI helpers for a bonding lab component. Note panels are tinted by a tone code (1
 * and 2 each pick a colour, anything else is neutral) and can mirror their first sentence onto a
 * 3D result line, alongside bar meters, slider rows, a step guide card, and shell-count helpers
 * for an ionic stage. The guide has a fixed order: BuildGuideCard creates five reusable rows and a
 * floating tag, Guide(steps, cur) records finished steps and sets the _gMute flag, and PointAll
 * reads that flag to decide whether to light pills and panels. StepGuide then animates whatever
 * PointAll lit. All guide state lives in the shared _g* fields, so Guide must run before PointAll
 * for muting to be current.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    // ═══════════════════════════════════════════════════════════════════════
    //  BondingLab — ৫ম অধ্যায় · রাসায়নিক বন্ধন
    // ═══════════════════════════════════════════════════════════════════════
    public partial class BondingLab : MonoBehaviour
    {
        // ─── Helpers & palette ──────────────────────────────────────────

        private void ToneNote(TextMeshProUGUI t, int tone)
        {
            // A null text returns early, so callers can pass widgets that were never built.
            if (t == null)
            {
                return;
            }

            // The panel is the Image on the text's parent; a text with no parent, or a parent with
            // no Image, gets no tint.
            Image panel = t.transform.parent != null ? t.transform.parent.GetComponent<Image>() : null;
            if (panel != null)
            {
                // Tone 2 and tone 1 each get their own fixed colour, and every other value,
                // including 0, falls back to CAccentSoft.
                panel.color = tone == 2 ? Hex("3a1c1c") : tone == 1 ? Hex("17301f") : CAccentSoft;
            }

            // The rim is a sibling named "Stroke" under the same parent, coloured to match: faded
            // CBad for tone 2, faded CGood for tone 1, otherwise CRim.
            Transform rim = t.transform.parent != null ? t.transform.parent.Find("Stroke") : null;
            if (rim != null)
            {
                rim.GetComponent<Image>().color = tone == 2 ? Fade(CBad, 0.7f) : tone == 1 ? Fade(CGood, 0.7f) : CRim;
            }
        }

        /// <summary>
        /// A null or empty s hides the whole parent panel. Only messages with a non-zero tone go to
        /// the 3D line and to ShowResult.
        /// </summary>
        private void Note(TextMeshProUGUI t, string s, int tone = 0)
        {
            if (t == null)
            {
                return;
            }

            bool on = !string.IsNullOrEmpty(s);
            // Visibility is switched on the parent so the panel background hides together with its
            // text.
            t.transform.parent.gameObject.SetActive(on);
            SetText(t, s);
            ToneNote(t, tone);
            // A neutral or empty note passes an empty string, which hides any previous 3D result
            // line.
            ResultTo3D(on && tone != 0 ? s : "", tone);
            if (on && tone != 0)
            {
                ShowResult(s, tone);
            }
        }

        /// <summary>
        /// Creates a centred, wrapping label at height y that starts hidden. The width is set by
        /// the caller and the height is fixed at 1.2.
        /// </summary>
        private TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            TextMeshPro t = Label(parent, "", CGood, 2.3f, "Result Label", false);
            t.transform.localPosition = new Vector3(0f, y, 0f);
            t.textWrappingMode = TextWrappingModes.Normal;
            t.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            t.alignment = TextAlignmentOptions.Center;
            t.gameObject.SetActive(false);
            return t;
        }

        /// <summary>
        /// _result3D is always hidden first, so only _resultLine can show a result.
        /// </summary>
        private void ResultTo3D(string s, int tone)
        {
            if (_result3D != null)
            {
                _result3D.gameObject.SetActive(false);
            }

            if (_resultLine == null)
            {
                return;
            }

            string line = s;
            // Cuts the text after the first '।' or '!'. For "A। B" the cut is at index 1, which is
            // above 0 and below Length-1, giving "A।". If the mark is missing, at index 0, or is
            // the last character, the text is kept whole.
            int cut = line.IndexOfAny(new[] { '।', '!' });
            if (cut > 0 && cut < line.Length - 1)
            {
                line = line.Substring(0, cut + 1);
            }

            // An empty line hides the label and stops before any text or colour is set.
            _resultLine.gameObject.SetActive(!string.IsNullOrEmpty(line));
            if (string.IsNullOrEmpty(line))
            {
                return;
            }

            SetText(_resultLine, line);
            // Tone 1 gets one colour; any other tone, including 2, gets the other.
            _resultLine.color = tone == 1 ? Hex("8ce99a") : Hex("ff8a80");
        }

        // ফিল্ড-বার মিটার — বাস্তবের একটা মাত্রা (অম্লত্ব, তড়িৎ-ঋণাত্মকতা...) বারের দৈর্ঘ্য হয়।
        private Meter MakeMeter(Transform parent, string label, Color fill)
        {
            // Builds a row of label, bar lane and value text.
            RectTransform mr = HBox(parent, 10f, TextAnchor.MiddleLeft, "Meter");

            TextMeshProUGUI ml = Txt(mr, label, 15f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, "Label");
            // Sizing and styling run only while _fresh is true, but the child lookups always run,
            // so the returned Meter always refers to the Fill and Value objects.
            if (_fresh)
            {
                LayoutElement le = Get<LayoutElement>(ml.gameObject);
                le.minWidth = le.preferredWidth = 122f;
                ml.textWrappingMode = TextWrappingModes.Normal;
            }

            Image lane = Plain(mr, "Bar", new Color(1f, 1f, 1f, 0.12f), 0f, 14f, 7f);
            if (_fresh)
            {
                Flex(lane.gameObject, 1f);
            }

            // The Fill child first stretches across the whole lane; SetMeter later narrows it by
            // moving its right anchor.
            RectTransform fr = UiRect("Fill", lane.transform, keep: true);
            bool fresh = _fresh;
            Image bar = Get<Image>(fr.gameObject);
            if (fresh)
            {
                fr.anchorMin = Vector2.zero;
                fr.anchorMax = new Vector2(1f, 1f);
                fr.offsetMin = fr.offsetMax = Vector2.zero;
                bar.sprite = Round;
                bar.type = Image.Type.Sliced;
                bar.pixelsPerUnitMultiplier = 4.571429f;
                bar.color = fill;
                bar.raycastTarget = false;
            }

            TextMeshProUGUI mv = Txt(mr, "", 15f, CInk, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh)
            {
                LayoutElement lv = Get<LayoutElement>(mv.gameObject);
                lv.minWidth = lv.preferredWidth = 54f;
                mv.textWrappingMode = TextWrappingModes.NoWrap;
            }

            // The caller keeps this Meter and passes it to SetMeter to update the bar and its
            // text.
            return new Meter { fill = fr, fillImg = bar, value = mv };
        }

        /// <summary>
        /// Returns quietly when the meter or its fill is missing.
        /// </summary>
        private static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || m.fill == null)
            {
                return;
            }

            // The clamped fraction becomes the fill's right anchor, so f = 0.4 fills the left 40%
            // of the lane and f = 1.7 is treated as 1.
            f = Mathf.Clamp01(f);
            m.fill.anchorMax = new Vector2(f, 1f);
            // At 0.005 or below the fill object is switched off entirely, so 0.004 draws nothing
            // at all.
            m.fill.gameObject.SetActive(f > 0.005f);
            if (m.value != null)
            {
                m.value.text = P(text);
            }
        }

        /// <summary>
        /// Clamps, scales to 0–100, rounds and formats through BondingContent.Bn, then appends "%".
        /// For example 0.456 becomes 45.6, then 46, then Bn(46) + "%".
        /// </summary>
        private static string BnPct(float f)
        {
            return BondingContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%";
        }

        /// <summary>
        /// Puts a header row with a flexing label and a bold value text above a slider made under
        /// the same parent. The slider is returned through s and the value text is returned, so the
        /// caller can update it in change.
        /// </summary>
        private TextMeshProUGUI SliderRow(Transform parent, string label,
            out Slider s, float min, float max, Color fill,
            UnityAction<float> change)
        {
            RectTransform h = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
            TextMeshProUGUI l = Txt(h, label, 16f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh)
            {
                Flex(l.gameObject, 1f);
            }

            TextMeshProUGUI val = Txt(h, "", 18f, CInk, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh)
            {
                val.textWrappingMode = TextWrappingModes.NoWrap;
            }

            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return val;
        }

        /// <summary>
        /// The section header is added only when the title is non-empty.
        /// </summary>
        private RectTransform Block(Transform parent, string objName, string title)
        {
            RectTransform blk = InfoBlock(parent, objName);
            if (!string.IsNullOrEmpty(title))
            {
                SectionHeader(blk, title);
            }

            return blk;
        }

        /// <summary>
        /// Applies the on state first, then the disabled state.
        /// </summary>
        private void ButtonState(Pill p, bool on, bool disabled)
        {
            SetPillOn(p, on);
            SetPillDisabled(p, disabled);
        }

        // ─── BondingLab : guide card + highlight targeting ──────────────────
        //     একটা ছোট গাইড-কার্ড কামরার বাঁ উপরে থাকে, ×-তে বন্ধ করা যায়। চাপার জায়গাটা
        //     জ্বল-জ্বল করে (halo-র RaycastTarget বন্ধ — সত্যিকারের বোতামই চাপতে হয়, clone বানানো হয় না)।

        private void ClearGuideRefs()
        {
            // Drops the per-build references only; _gDone, _gClosed, _gCard, _gTitle and _gTagText
            // are left as they are.
            _gRows.Clear();
            _gOn.Clear();
            _gTargets.Clear();
            _gHalos.Clear();
            _gTag = null;
        }

        /// <summary>
        /// Anchors the card to the top-left corner of _mid at (8, -8), 340 units wide, with its
        /// height fitted to its content.
        /// </summary>
        private void BuildGuideCard(Transform content)
        {
            var card = Card(_mid, "Guide Card", Hex("1b2f63", 0.96f), 12f, new RectOffset(12, 12, 10, 12), 6f);
            if (_fresh)
            {
                card.anchorMin = card.anchorMax = new Vector2(0f, 1f);
                card.pivot = new Vector2(0f, 1f);
                card.anchoredPosition = new Vector2(8f, -8f);
                card.sizeDelta = new Vector2(340f, 0f);
                Get<ContentSizeFitter>(card.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }

            _gCard = card.gameObject; // cached — Guide() sets visibility every step

            RectTransform head = HBox(card, 8f, TextAnchor.MiddleLeft, "Guide Head");

            _gTitle = Txt(head, "এখন কী করবেন", 17f, CGold, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh)
            {
                Flex(_gTitle.gameObject, 1f);
            }

            // The close button is a faint round background with two 16 × 2.6 bars rotated +45° and
            // -45°. The bars ignore layout so they overlap at the centre and form the cross.
            RectTransform close = UiRect("Close", head, keep: true);
            bool fc = _fresh;
            Image cimg = Get<Image>(close.gameObject);
            if (fc)
            {
                LayoutElement cle = Get<LayoutElement>(close.gameObject);
                cle.minHeight = cle.preferredWidth = cle.minWidth = cle.preferredHeight = 32f;
                cle.flexibleWidth = 0f;
                cimg.sprite = Round;
                cimg.color = new Color(1f, 1f, 1f, 0.10f);
                for (var k = 0; k < 2; k++) // a ×
                {
                    RectTransform bar = UiRect(k == 0 ? "Bar A" : "Bar B", close, keep: true);
                    Image bi = Get<Image>(bar.gameObject);
                    bar.anchorMin = bar.anchorMax = new Vector2(0.5f, 0.5f);
                    bar.pivot = new Vector2(0.5f, 0.5f);
                    bar.sizeDelta = new Vector2(16f, 2.6f);
                    bar.anchoredPosition = Vector2.zero;
                    bar.localRotation = Quaternion.Euler(0f, 0f, k == 0 ? 45f : -45f);
                    bi.color = CInk;
                    bi.raycastTarget = false;
                    Get<LayoutElement>(bar.gameObject).ignoreLayout = true;
                }
            }

            Button cb = Get<Button>(close.gameObject);
            if (fc)
            {
                cb.targetGraphic = cimg;
                ColorBlock b = cb.colors;
                b.highlightedColor = new Color(2.5f, 2.5f, 2.5f);
                b.colorMultiplier = 3f;
                cb.colors = b;
                // Navigation is turned off, so keyboard or controller focus never lands on the
                // close button.
                cb.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            cb.onClick.AddListener(CloseGuide);

            // Exactly five rows are made. Guide hides rows beyond the step count and never shows
            // steps past the fifth, although its title still counts them.
            for (int i = 0; i < 5; i++)
            {
                RectTransform row = UiRect("Step", card, keep: true);
                bool fr = _fresh;
                Image rowBg = Get<Image>(row.gameObject);
                if (fr)
                {
                    rowBg.sprite = Round;
                    rowBg.type = Image.Type.Sliced;
                    rowBg.pixelsPerUnitMultiplier = 3.5555556f;
                    rowBg.raycastTarget = false;
                    HorizontalLayoutGroup rl = Get<HorizontalLayoutGroup>(row.gameObject);
                    rl.padding = new RectOffset(8, 8, 6, 6);
                    rl.spacing = 10f;
                    rl.childAlignment = TextAnchor.MiddleLeft;
                    rl.childControlWidth = rl.childControlHeight = true;
                    rl.childForceExpandWidth = rl.childForceExpandHeight = false;
                }

                Image badge = Plain(row, "Number", CMuted, 28f, 28f, 14f);

                // Each badge shows its 1-based row number in Bn form.
                TextMeshProUGUI num = Txt(badge.transform, BondingContent.Bn(i + 1), 15f, Hex("0b1530"),
                    FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (_fresh)
                {
                    Stretch(num.rectTransform, 0f, 0f, 0f, 0f);
                    num.textWrappingMode = TextWrappingModes.NoWrap;
                    Get<LayoutElement>(num.gameObject).ignoreLayout = true;
                }

                TextMeshProUGUI text = Txt(row, "", 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft,
                    "Text");
                if (_fresh)
                {
                    Flex(text.gameObject, 1f);
                    text.lineSpacing = 6f;
                }

                _gRows.Add(new GuideRow
                {
                    go = row.gameObject, bg = rowBg, badge = badge, num = num, text = text
                });
            }

            // ── instruction tag hung under the lit target, outside the card
            //    (siblings of the card's VerticalLayoutGroup would be laid out and reflowed away) ──
            _gTag = UiRect("Guide Tag", _uiRoot, keep: false);
            // The tag is styled on every build, not only when _fresh. Its bottom-centre pivot lets
            // StepGuide place its lower edge just above the target.
            Image gImg = Get<Image>(_gTag.gameObject);
            gImg.sprite = Round;
            gImg.type = Image.Type.Sliced;
            gImg.pixelsPerUnitMultiplier = 2.2857144f;
            gImg.color = CGold;
            gImg.raycastTarget = false;
            _gTag.pivot = new Vector2(0.5f, 0f);
            _gTag.anchorMin = _gTag.anchorMax = new Vector2(0.5f, 0f);
            HorizontalLayoutGroup tg = Get<HorizontalLayoutGroup>(_gTag.gameObject);
            tg.padding = new RectOffset(12, 12, 2, 4);
            tg.childControlWidth = tg.childControlHeight = true;
            tg.childForceExpandWidth = tg.childForceExpandHeight = false;
            tg.childAlignment = TextAnchor.MiddleCenter;
            // This later false overrides the true set above, so the fixed 30-unit heights set
            // below stay in force.
            tg.childControlHeight = false;
            ContentSizeFitter gFit = Get<ContentSizeFitter>(_gTag.gameObject);
            gFit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            gFit.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);
            _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00"), FontStyles.Bold,
                TextAlignmentOptions.Center, "Text");
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
            _gTagText.lineSpacing = 0f;
            _gTagText.margin = Vector4.zero;
            _gTagText.alignment = TextAlignmentOptions.Midline;
            _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);
            // The tag starts hidden; PointAll shows it once there is something to point at.
            _gTag.gameObject.SetActive(false);
        }

        // ── Guide(steps, cur): marks earlier steps done, colours the rows and updates the title ──
        private void Guide(string[] steps, int cur)
        {
            // A null steps array becomes empty. Each step before cur is added to _gDone by its
            // text, so done state persists across calls, and identical step strings share it.
            _gSteps = steps ?? new string[0];
            _gCur = cur;
            for (int i = 0; i < cur && i < _gSteps.Length; i++)
            {
                _gDone.Add(_gSteps[i]);
            }

            // With no steps, allDone stays true.
            bool allDone = true;
            foreach (string s in _gSteps)
            {
                allDone &= _gDone.Contains(s);
            }

            // Muted when the guide is closed, every step is done, cur is past the end, or the
            // current step's text is already done. The short-circuit stops the index from running
            // past the end. For steps A, B, C, revisiting cur = 1 after B was done mutes the
            // highlights.
            _gMute = _gClosed | allDone || cur >= _gSteps.Length || _gDone.Contains(_gSteps[cur]);
            // The card is hidden on every call, whatever the step.
            if (_gCard != null)
            {
                _gCard.SetActive(false);
            }

            // The last step is marked done only after muting was decided, so it lights on its
            // first visit and is muted on later ones.
            if (cur == _gSteps.Length - 1)
            {
                _gDone.Add(_gSteps[cur]);
            }

            // Earlier rows are styled as done, the row at cur as current, and later rows as
            // pending.
            for (int i = 0; i < _gRows.Count; i++)
            {
                GuideRow row = _gRows[i];
                bool shown = i < _gSteps.Length;
                row.go.SetActive(shown);
                if (!shown)
                {
                    continue;
                }

                SetText(row.text, _gSteps[i]);
                bool done = i < cur;
                bool now = i == cur;
                row.bg.color = now ? Hex("3a1a52") : new Color(1f, 1f, 1f, done ? 0.03f : 0f);
                row.badge.color = done ? CGood : now ? CGold : Hex("3a4670");
                row.num.color = done || now ? Hex("0b1530") : CMuted;
                row.text.color = now ? Color.white : done ? Fade(CGood, 0.85f) : CMuted;
                row.text.fontStyle = now ? FontStyles.Bold : FontStyles.Normal;
            }

            if (_gTitle != null)
            {
                // Past the end, the title shows the completion message; otherwise it shows the
                // step count, e.g. cur = 1 of 3 gives Bn(2) + "/" + Bn(3).
                SetText(_gTitle, cur >= _gSteps.Length
                    ? "সব ধাপ শেষ! আবার করে দেখতে পারেন"
                    : "এখন কী করবেন · ধাপ " + BondingContent.Bn(Mathf.Min(cur + 1, _gSteps.Length)) + "/" +
                      BondingContent.Bn(_gSteps.Length));
            }
        }

        /// <summary>
        /// Lights dock pills only.
        /// </summary>
        private void Point(params Pill[] dock)
        {
            PointAll(dock, null);
        }

        /// <summary>
        /// Lights panel rects only.
        /// </summary>
        private void PointPanel(params RectTransform[] panel)
        {
            PointAll(null, panel);
        }

        // ── lights the given dock pills and/or panel rects; clears the previous ones first ──
        private void PointAll(Pill[] dock = null, RectTransform[] panel = null)
        {
            // Undoes the previous lighting: pills are switched off and their StepGuide scale
            // reset, halos hidden, and override sorting turned off. The added Canvas components
            // are left in place.
            foreach (Pill p in _gOn)
            {
                if (p != null && p.button != null)
                {
                    SetPillOn(p, false);
                    p.button.transform.localScale = Vector3.one;
                }
            }

            _gOn.Clear();
            foreach (RectTransform t in _gTargets)
            {
                if (t == null)
                {
                    continue;
                }

                t.localScale = Vector3.one;
                if (_gHalos.TryGetValue(t, out Image halo) && halo != null)
                {
                    halo.gameObject.SetActive(false);
                }

                Canvas cv = t.GetComponent<Canvas>();
                if (cv != null)
                {
                    cv.overrideSorting = false;
                }
            }

            _gTargets.Clear();
            // The old lights are cleared even when muted, so muting or closing removes every
            // highlight and hides the tag.
            if (_gMute)
            {
                if (_gTag != null)
                {
                    _gTag.gameObject.SetActive(false);
                }

                return;
            }

            if (dock != null)
            {
                foreach (Pill p in dock)
                {
                    // Pills whose button object is inactive are skipped and never lit.
                    if (p != null && p.button != null && p.button.gameObject.activeSelf)
                    {
                        SetPillOn(p, true);
                        _gOn.Add(p);
                        AddTarget((RectTransform)p.button.transform);
                    }
                }
            }

            if (panel != null)
            {
                foreach (RectTransform r in panel)
                {
                    if (r != null)
                    {
                        AddTarget(r);
                    }
                }
            }

            if (_gTag == null)
            {
                return;
            }

            // The tag appears only in play mode and only when there is at least one target. In the
            // editor, halos still appear because AddTarget shows them before its play-mode check.
            _gTag.gameObject.SetActive(_gTargets.Count > 0 && Application.isPlaying);
            _gTag.SetAsLastSibling();
            if (Application.isPlaying)
            {
                Canvas tc = _gTag.GetComponent<Canvas>();
                if (tc == null)
                {
                    tc = _gTag.gameObject.AddComponent<Canvas>();
                }

                tc.overrideSorting = true;
                // Sorting order +41 is one above the targets' +40, so the tag draws over the
                // raised targets.
                tc.sortingOrder = canvasSortingOrder + 41;
            }

            if (_gTagText != null)
            {
                // With more than one target, the text asks the user to press one of them.
                SetText(_gTagText, _gTargets.Count > 1 ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
            }
        }

        /// <summary>
        /// A halo is created once per rect and cached in _gHalos. It stretches 8 units past each
        /// edge, ignores layout and takes no raycasts, so presses reach the real control. Adding
        /// the same rect twice lists it twice.
        /// </summary>
        private void AddTarget(RectTransform t)
        {
            _gTargets.Add(t);
            if (!_gHalos.TryGetValue(t, out Image halo) || halo == null)
            {
                RectTransform hr = UiRect("Guide Halo", t, keep: false);
                halo = Get<Image>(hr.gameObject);
                hr.anchorMin = Vector2.zero;
                hr.anchorMax = Vector2.one;
                hr.pivot = new Vector2(0.5f, 0.5f);
                hr.offsetMin = new Vector2(-8f, -8f);
                hr.offsetMax = new Vector2(8f, 8f);
                Get<LayoutElement>(hr.gameObject).ignoreLayout = true;
                halo.sprite = StrokeSprite(8f);
                halo.type = Image.Type.Sliced;
                halo.pixelsPerUnitMultiplier = 2f;
                halo.color = CHalo;
                halo.raycastTarget = false;
                _gHalos[t] = halo;
            }

            halo.gameObject.SetActive(true);
            // Making the halo the last sibling draws it over the target's other children.
            halo.transform.SetAsLastSibling();
            if (!Application.isPlaying)
            {
                return;
            }

            // In play mode a nested Canvas with override sorting lifts the target above the rest
            // of the UI. A GraphicRaycaster is added alongside it so the target can still receive
            // clicks under its own Canvas.
            Canvas cv = t.GetComponent<Canvas>();
            if (cv == null)
            {
                cv = t.gameObject.AddComponent<Canvas>();
                t.gameObject.AddComponent<GraphicRaycaster>();
            }

            cv.overrideSorting = true;
            cv.sortingOrder = canvasSortingOrder + 40;
        }

        /// <summary>
        /// _gClosed stays set, so every later Guide call stays muted; PointAll(null, null) removes
        /// the current lights.
        /// </summary>
        private void CloseGuide()
        {
            _gClosed = true;
            if (_gCard != null)
            {
                _gCard.SetActive(false);
            }

            _gMute = true;
            PointAll(null, null);
        }

        private void StepGuide()
        {
            // Pulse runs 0 to 1 on a sine of unscaled time at 5.5 rad/s, so the animation keeps
            // going when timeScale is 0.
            float tt = Time.unscaledTime;
            float pulse = 0.5f + 0.5f * Mathf.Sin(tt * 5.5f);
            foreach (RectTransform t in _gTargets) // halo opacity pulse
            {
                if (t != null && _gHalos.TryGetValue(t, out Image im) && im != null)
                {
                    // Halo alpha swings between 0.75 and 1.
                    im.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.75f + 0.25f * pulse);
                }
            }

            foreach (Pill p in _gOn) // lit pills breathe
            {
                if (p != null && p.button != null)
                {
                    // Lit pills scale between 1 and 1.05; PointAll resets them to 1.
                    p.button.transform.localScale = Vector3.one * (1f + 0.05f * pulse);
                }
            }

            if (_gTag == null || !_gTag.gameObject.activeSelf)
            {
                return;
            }

            // The tag hides when the first target is missing or inactive in the hierarchy.
            if (_gTargets.Count == 0 || _gTargets[0] == null || !_gTargets[0].gameObject.activeInHierarchy)
            {
                _gTag.gameObject.SetActive(false);
                return;
            }

            var c0 = new Vector3[4];
            _gTargets[0].GetWorldCorners(c0);
            // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so c0[1] is
            // the first target's top-left and c3[2] the last one's top-right. A first target
            // spanning x 100–140 and a last one spanning 200–260 give a centre x of 180.
            RectTransform last = _gTargets[_gTargets.Count - 1] != null
                ? _gTargets[_gTargets.Count - 1]
                : _gTargets[0];
            var c3 = new Vector3[4];
            last.GetWorldCorners(c3);
            Vector3 bc = new((c0[1].x + c3[2].x) * 0.5f, c0[1].y, 0f); // top centre of the lit span
            // The 6 to 11 unit lift is multiplied by the root's world scale, so the gap stays in
            // canvas units.
            float scale = _uiRoot != null ? _uiRoot.lossyScale.y : 1f;
            _gTag.position = bc + Vector3.up * ((6f + 5f * pulse) * scale);
        }

        // ─── Ionic-bond 3D stage: two atoms → + / − ions → crystal ──────

        private IonPair IPC
        {
            // Returns the IP entry at index _ioPi.
            get { return IP[_ioPi]; }
        }

        private static float RS(int k)
        {
            // Linear in k: 0 gives 0.55, 1 gives 0.97, 2 gives 1.39.
            return 0.55f + k * 0.42f;
        }

        private static List<int> ShellsOf(int z)
        {
            // Fills capacities 2, 8, 8, 2 in order: z = 11 gives [2, 8, 1], z = 20 gives [2, 8, 8,
            // 2], electrons beyond 20 are dropped, and z ≤ 0 gives an empty list.
            int[] caps = { 2, 8, 8, 2 };
            var o = new List<int>();
            int rem = z;
            foreach (int c in caps)
            {
                if (rem <= 0)
                {
                    break;
                }

                int k = Mathf.Min(c, rem);
                o.Add(k);
                rem -= k;
            }

            return o;
        }

        // ── Outer shell & octet test ──
        private static int OuterK(IAtom a)
        {
            // Returns the largest value in a.ek, or 0 when it is empty.
            int k = 0;
            foreach (int c in a.ek)
            {
                k = Mathf.Max(k, c);
            }

            return k;
        }

        private static int OuterN(IAtom a)
        {
            // Counts how many entries equal that largest value; ek {1, 1, 0} gives 2.
            int k = OuterK(a);
            int n = 0;
            foreach (int c in a.ek)
            {
                if (c == k)
                {
                    n++;
                }
            }

            return n;
        }

        private static bool IsFull(IAtom a)
        {
            // When the largest value is 0 the test needs exactly 2 matching entries, otherwise
            // exactly 8; an empty ek gives 0 matches and is not full.
            return (OuterK(a) == 0 ? OuterN(a) == 2 : OuterN(a) == 8);
        }

        private void BuildIonicStage()
        {
            // The root is active while the atom, crystal and attraction-glow objects start
            // inactive. _result3D is created here and is the label ResultTo3D always hides.
            _ioRoot = Node("Ionic Model", _view, true).transform;
            _ioGrp = Node("Atoms", _ioRoot, false).transform;
            _ioLat = Node("Crystal", _ioRoot, false).transform;
            _ioAttr = Glow(_ioRoot, Hex("ffd43b", 0.9f), 1.6f, "Attraction Glow", false).GetComponent<MeshRenderer>();
            _result3D = ResultLabel(_ioRoot, 3.2f, 9f);
        }

        private void ClearIonicRefs()
        {
            // Clears the per-pair references and lists only; _ioRoot, _ioGrp, _ioLat, _ioAttr and
            // _result3D are kept.
            _ioMetal = null;
            _ioNons.Clear();
            _ioProj.Clear();
            _ioIons.Clear();
            _ioPills = _ioOpts = null;
            _ioSend = _ioLatBtn = _ioAgain = null;
            _ioInner = null;
        }
    }
}
